/*
 * Declares one method that receives a label and the state machine to add a state to.
 */
using Gamelogic.Extensions;

namespace ObveRio.Creator.Extensions {
    public interface IStateImplementation<TLabel> {
        void AddAsState(TLabel label, StateMachine<TLabel> stateMachine);
    }
}
