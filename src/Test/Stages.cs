/*
 * Ten stages: Intro is zero, Tower1 to Tower6 are one to six, and Castle1 to Castle3 are seven to
 * nine.
 */
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public enum Stage
    {
        Intro,
        Tower1,
        Tower2,
        Tower3,
        Tower4,
        Tower5,
        Tower6,
        Castle1,
        Castle2,
        Castle3
    }
}
