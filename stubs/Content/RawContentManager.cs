// Stands in for what XNA's content pipeline compiled to .xnb: reads the raw files of Tiled maps (.tmx),
// Demina animations (.xml), particle effects (.xml), sound effects (.wav) and songs (.ogg), and caches
// each asset as the base ContentManager does. Textures (.png) and fonts (.xnb) are left to the base.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace ContentPipeline
{
    public class RawContentManager : ContentManager
    {
        public RawContentManager(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        public override T Load<T>(string assetName)
        {
            object asset;
            if (LoadedAssets.TryGetValue(assetName, out asset) && asset is T)
                return (T)asset;

            string path = Path.Combine(RootDirectory, assetName);
            if (typeof(T) == typeof(TiledLib.Map))
            {
                using (var stream = TitleContainer.OpenStream(path + ".tmx"))
                    asset = new TiledLib.Map(stream, Path.GetDirectoryName(assetName), this);
            }
            else if (typeof(T) == typeof(Demina.Animation))
            {
                using (var stream = TitleContainer.OpenStream(path + ".xml"))
                    asset = new Demina.Animation(stream, this);
            }
            else if (typeof(T) == typeof(ProjectMercury.ParticleEffect))
            {
                using (TitleContainer.OpenStream(path + ".xml"))
                    asset = new ProjectMercury.ParticleEffect();
            }
            else if (typeof(T) == typeof(SoundEffect))
            {
                using (var stream = TitleContainer.OpenStream(path + ".wav"))
                    asset = SoundEffect.FromStream(stream);
            }
            else if (typeof(T) == typeof(Song))
            {
                string file = Path.Combine(AppContext.BaseDirectory, path + ".ogg");
                asset = Song.FromUri(assetName, new Uri(Path.GetRelativePath(Environment.CurrentDirectory, file), UriKind.Relative));
            }
            else
            {
                return base.Load<T>(assetName);
            }

            LoadedAssets[assetName] = asset;
            return (T)asset;
        }
    }
}
