/*
 * Lists four directions as separate bits, so they can be combined.
 */
using System;

namespace HalloweenGame
{
    [Flags]
    public enum Direction
    {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 4,
        Right = 8
    }
}
