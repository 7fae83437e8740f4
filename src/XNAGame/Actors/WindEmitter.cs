using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using Microsoft.Xna.Framework.Content;
using TiledLib;
using HalloweenGame.Extras;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;

namespace HalloweenGame.Actors
{
}
