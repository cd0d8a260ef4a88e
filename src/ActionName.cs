using ObveRio.LinkedMask.InputConfiguration;

namespace ObveRio.LinkedMask
{
    /// <summary>
    /// Rewired action ids the menu dialogs switch on (InputData.ActionNameId).
    /// Down and Right are the move axes: the dialogs read their negative side as down/left, the positive side as up/right.
    /// </summary>
    public static class ActionName
    {
        /// <summary>
        /// Values are compile-time constants copied from RewiredConsts, so changing an id there
        /// means rebuilding every user of these.
        /// </summary>
        public const int Down = RewiredConsts.Action.Shared.MOVE_VERTICAL;
        public const int Right = RewiredConsts.Action.Shared.MOVE_HORIZONTAL;
        public const int Interact = RewiredConsts.Action.SharedGUI.SELECT;
    }
}
