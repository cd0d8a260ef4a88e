/*
 * Renames Rewired action constants for dialog input checks; as consts, their values are copied
 * into every reader at compile time, so readers need rebuilding when a source constant changes.
 */
using ObveRio.LinkedMask.InputConfiguration;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Rewired action ids of the pause dialog (InputData.ActionNameId).
    /// </summary>
    public static class TestInputActions
    {
        public const int EXECUTE = RewiredConsts.Action.SharedGUI.CLOSE;
        public const int SELECT = RewiredConsts.Action.SharedGUI.SELECT;
        public const int WIDGET_NAVIGATION_HORIZONTAL = RewiredConsts.Action.Shared.MOVE_HORIZONTAL;
        public const int WIDGET_NAVIGATION_VERTICAL = RewiredConsts.Action.Shared.MOVE_VERTICAL;
    }
}
