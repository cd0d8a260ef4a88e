/*
 * Sets up a stage section that holds a boss fight. The boss is initialized first, then handed
 * together with the player to the fight controller, whose reset event restarts the section music.
 */
using ObveRio.LinkedMask.Illusion.Bosses;
using ObveRio.LinkedMask.Screens;
using ObveRio.LinkedMask.Test;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Engine
{
public class Tower2BossKaizoScreenEngine : GameStageSectionScreenEngine
{
    //**************************************************
    // FIELDS
    //**************************************************
    
    [Group("Boss Kaizo")]
    [SerializeField]
    private TestKaizoBoss boss = null;
    [SerializeField]
    private TestBossFightController bossFight = null;
    
    //**************************************************
    // METHODS
    //**************************************************
    protected override void InitializeInternalData()
    {
        boss.Initialize();
        // The boss must be initialized before the fight controller receives it along with the
        // inherited player.
        bossFight.Initialize(boss, player);

        // When the fight resets, the music restarts through the inherited ResetMusic.
        bossFight.onReset += ResetMusic;
    }
}
}
