using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using Microsoft.Xna.Framework.Content;
using TiledLib;
using ProjectMercury;

namespace HalloweenGame.Actors
{
}
