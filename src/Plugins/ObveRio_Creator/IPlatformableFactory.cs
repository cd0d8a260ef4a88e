/*
 * Names platform movement modes Once, Loop and PingPong, numbered 0 to 2.
 */
using UnityEngine;

namespace ObveRio.Creator {
    public enum PlatformTypes {
        Once = 0,
        Loop,
        PingPong
    }
}
