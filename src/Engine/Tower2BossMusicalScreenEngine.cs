/*
 * Prepares a boss stage section by freezing the screw animator and initializing the musical
 * controller that belongs to the boss fight.
 */
using ObveRio.LinkedMask.Illusion.Bosses;
using ObveRio.LinkedMask.Screens;
using UnityEngine;
using ObveRio.Creator.Extensions;

namespace ObveRio.LinkedMask.Engine
{
public class Tower2BossMusicalScreenEngine : GameStageSectionScreenEngine
{
    //**************************************************
    // FIELDS
    //**************************************************

    [Group("Boss Musical")]
    [SerializeField]
    private Animator screwAnimator = null;

    [SerializeField]
    private Boss2MusicalController musicalController = null;
    
    //**************************************************
    // METHODS
    //**************************************************

    protected override void InitializeInternalData()
    {
        // Sets the "Speed" parameter to 0 and disables the animator, so the screw stays still
        // until other code enables it again.
        screwAnimator.SetFloat("Speed", 0);
        screwAnimator.enabled = false;
        musicalController.Initialize();
    }
}
}
