using Microsoft.Xna.Framework;
using Demina;
using TiledLib;
using Microsoft.Xna.Framework.Content;

namespace HalloweenGame.Actors
{
}
