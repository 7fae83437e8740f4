/*
 * Lists player input actions as bit flags that can be combined into one value.
 */
using System;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TiledLib;
using Utility;

namespace HalloweenGame.Actors
{
    /// <summary>
    /// Combined with OR, RightHeld | JumpHeld gives 2 | 32 = 34.
    /// </summary>
    [Flags]
    public enum PlayerAction
    {
        None = 0,
        RightHeld = 1 << 1,
        LeftHeld = 1 << 3,

        JumpPressed = 1 << 4,
        JumpHeld = 1 << 5,

        InteractPressed = 1 << 6,
        InteractHeld = 1 << 7
    };
}
