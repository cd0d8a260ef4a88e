/*
 * Runs one labelled state at a time; each state is a set of optional callbacks registered once by
 * AddState. Setting CurrentState calls the old state's stop callback, switches, then calls the new
 * state's start callback. The owner must forward its own Update and FixedUpdate calls, which reach
 * the current state only; before any state is set they do nothing.
 */
using System;
using System.Collections.Generic;

namespace ObveRio.Creator
{
    public class SGStateMachine<TLabel>
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private readonly Dictionary<TLabel, State> states = new Dictionary<TLabel, State>();
        /// <summary>
        /// Null until the first change. Until then CurrentState reads as default(TLabel), which for
        /// an enum equals its first value, so HasState tells the two apart.
        /// </summary>
        private State currentState;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public bool HasState => currentState != null;

        public TLabel CurrentState
        {
            get { return currentState != null ? currentState.Label : default(TLabel); }
            set { ChangeState(value); }
        }

        //**************************************************
        // METHODS
        //**************************************************

        public void AddState(TLabel label, Action onStart, Action onUpdate = null, Action onFixedUpdate = null, Action onStop = null)
        {
            // A label added twice throws ArgumentException from the dictionary.
            states.Add(label, new State(label, onStart, onUpdate, onFixedUpdate, onStop));
        }

        /// <summary>
        /// Switches without calling any stop or start callback. An unknown label throws
        /// KeyNotFoundException and keeps the current state.
        /// </summary>
        public void SilentChangeState(TLabel label)
        {
            currentState = states[label];
        }

        public void Update()
        {
            currentState?.OnUpdate?.Invoke();
        }

        public void FixedUpdate()
        {
            currentState?.OnFixedUpdate?.Invoke();
        }

        private void ChangeState(TLabel label)
        {
            // The lookup comes first, so an unknown label throws before the old state is stopped.
            // Changing to the current label still runs its stop and then its start.
            var nextState = states[label];

            currentState?.OnStop?.Invoke();
            currentState = nextState;
            currentState.OnStart?.Invoke();
        }

        private class State
        {
            public State(TLabel label, Action onStart, Action onUpdate, Action onFixedUpdate, Action onStop)
            {
                Label = label;
                OnStart = onStart;
                OnUpdate = onUpdate;
                OnFixedUpdate = onFixedUpdate;
                OnStop = onStop;
            }

            public TLabel Label { get; }
            public Action OnStart { get; }
            public Action OnUpdate { get; }
            public Action OnFixedUpdate { get; }
            public Action OnStop { get; }
        }
    }
}
