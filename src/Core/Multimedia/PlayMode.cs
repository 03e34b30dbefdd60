/*
 * Playback behaviours for sequences. OnceAndStop has value 0 and is the default.
 */
using System;

namespace SeldaVik.Core.Multimedia {
    public enum PlayMode {
        OnceAndStop, OnceKeepLast, Loop, PingPong, Random
    }
}
