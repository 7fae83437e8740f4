/*
 * Lists the speech events by name; the members take the values 0, 1 and 2.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Utility;

namespace HalloweenGame
{
    public enum SpeechEvent
    {
        Start,
        Legend,
        Hurry
    };
}
