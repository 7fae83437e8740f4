using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using HalloweenGame.Extras;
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
