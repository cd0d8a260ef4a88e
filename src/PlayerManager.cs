/*
 * Names the player's animations and movement states, giving each member a fixed int value.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask {
    /// <summary>
    /// Values are explicit and not in name order: Pose02 is 6, while Pose00, Pose01 and Pose03 to
    /// Pose09 take 13 to 21. Keep existing numbers unchanged when adding entries.
    /// </summary>
    public enum PlayerAnimation {
        Idle = 0,
        Jump = 1,
        Fall = 2,
        Walk = 3,
        Spin = 4,
        SpinFall = 5,
        Pose02 = 6,
        RaidHorizontal = 7,
        RaidUp = 8,
        RaidDown = 9,
        ClimbingIdle = 10,
        Climbing = 11,
        Slide = 12,
        Pose00 = 13,
        Pose01 = 14,
        Pose03 = 15,
        Pose04 = 16,
        Pose05 = 17,
        Pose06 = 18,
        Pose07 = 19,
        Pose08 = 20,
        Pose09 = 21,
        WallGrab = 22,
        Shrine = 23,
        ShrineUp = 24,
        EndTowerLoop = 25,
        EndTower = 26,
        EndTowerLoop2 = 27
    }
    /// <summary>
    /// States run from 0 to 13 without gaps.
    /// </summary>
    public enum PlayerState {
        Grounded = 0,
        Jumping = 1,
        Falling = 2,
        Raiding = 3,
        Climbing = 4,
        OnPipe = 5,
        Dead = 6,
        Cinematic = 7,
        ButtonSpinning = 8,
        WallGrab = 9,
        FeatherFalling = 10,
        StickyRoof = 11,
        MagmaSpring = 12,
        IceFloor = 13
    }
}
