/*
 * Twelve section values are numbered in declaration order, not grouped by name, so Entrance is ten
 * and LastCorridor eleven.
 */
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public enum StageSection
    {
        Start,
        Puzzle,
        Isolated,
        Kaizo,
        Sword,
        Hand,
        BossMusical,
        BossKaizo,
        EmptyThrone,
        Learn,
        Entrance,
        LastCorridor
    }
}
