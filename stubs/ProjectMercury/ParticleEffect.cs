// Stand-in for the Mercury Particle Engine (ProjectMercury): a particle renderer is not rebuilt.
// Effects load from their file, take their calls and draw nothing.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectMercury
{
    public class ParticleEffect
    {
        public void Initialise()
        {
        }

        public void LoadContent(ContentManager content)
        {
        }

        public void Update(float deltaSeconds)
        {
        }

        public void Trigger(Vector2 position)
        {
        }
    }
}

namespace ProjectMercury.Renderers
{
    public abstract class Renderer
    {
        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        public virtual void LoadContent(ContentManager content)
        {
        }

        public abstract void RenderEffect(ParticleEffect effect, ref Matrix transform);
    }

    public class SpriteBatchRenderer : Renderer
    {
        public override void RenderEffect(ParticleEffect effect, ref Matrix transform)
        {
        }
    }
}
