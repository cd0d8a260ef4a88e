// Stand-in for Gamelogic.Extensions.StateMachine<TLabel> (Gamelogic Extensions asset): only named as a parameter type by the studio's IStateImplementation.
namespace Gamelogic.Extensions
{
    /// <summary>
    /// Empty in this stub; the library's class adds states and switches between them.
    /// </summary>
    public class StateMachine<TLabel>
    {
    }
}
