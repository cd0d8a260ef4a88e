using ObveRio.LinkedMask.InputConfiguration;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Rewired action ids of the radial menu (cast to int against InputData.ActionNameId).
    /// </summary>
    public enum InputActionNames
    {
        /// <summary>
        /// Members equal the RewiredConsts ids, so casting to int yields the id Rewired reports.
        /// </summary>
        RightStickVerticalActionName = RewiredConsts.Action.GamePlay.RIGHTSTICKVERTICAL,
        RightStickHorizontalActionName = RewiredConsts.Action.GamePlay.RIGHTSTICKHORIZONTAL,
        RadialWeaponName = RewiredConsts.Action.GamePlay.OPENWEAPONMENU,
        RadialMaskName = RewiredConsts.Action.GamePlay.OPENMASKMENU
    }
}
