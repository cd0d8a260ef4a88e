namespace ObveRio.LinkedMask.InputConfiguration
{
    /// <summary>
    /// Rewired action ids of the data select dialog (cast to int against InputData.ActionNameId).
    /// </summary>
    public enum InputActionType
    {
        /// <summary>
        /// Values are the Rewired constants themselves, so both must change together.
        /// </summary>
        ScrollControl = RewiredConsts.Action.Shared.MOVE_VERTICAL,
        Confirm = RewiredConsts.Action.SharedGUI.SELECT
    }
}
