// Stand-in for Gamelogic.Extensions.StateTracker<T> and IStateToken<T> (Gamelogic Extensions asset): counts active states, tells when the last one stops.
using System;
using System.Collections.Generic;

namespace Gamelogic.Extensions
{
    public interface IStateToken<TStateData>
    {
    }

    public class StateTracker<TStateData>
    {
        private sealed class StateToken : IStateToken<TStateData>
        {
        }

        private readonly List<IStateToken<TStateData>> activeTokens = new List<IStateToken<TStateData>>();

        // Raised when the last active state is stopped.
        public event Action OnStateInactive;

        public IStateToken<TStateData> StartState(TStateData stateData)
        {
            var token = new StateToken();
            activeTokens.Add(token);
            return token;
        }

        public void StopState(IStateToken<TStateData> token)
        {
            if (!activeTokens.Remove(token))
            {
                return;
            }

            if (activeTokens.Count == 0)
            {
                OnStateInactive?.Invoke();
            }
        }
    }
}
