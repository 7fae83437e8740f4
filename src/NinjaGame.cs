using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using HalloweenGame.Actors;

namespace HalloweenGame
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public abstract class NinjaGame : Game
	{
		public static NinjaGame Instance { get; private set; }

		public static bool IsPC
		{
			get
			{
#if XBOX
				return false;
#else
				return true;
#endif
			}
		}

		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;

		InputManager inputManager;
		ScreenManager screenManager;

		string[] programArguments;
				
		Texture2D whiteTexture;

		Random random;
		
		ProjectMercury.Renderers.Renderer particleRenderer;

		public InputManager InputManager { get { return inputManager; } }
		public ScreenManager ScreenManager { get { return screenManager; } }
		public SpriteBatch SpriteBatch { get { return spriteBatch; } }
		public Texture2D WhiteTexture { get { return whiteTexture; } }
		public Random Random { get { return random; } }
		public ProjectMercury.Renderers.Renderer ParticleRenderer { get { return particleRenderer; } }
		public AudioManager AudioManager { get; protected set; }

		public string[] ProgramArguments { get { return programArguments; } }

		protected GraphicsDeviceManager Graphics { get { return graphics; } }
						
		public NinjaGame(string[] args)
		{
			if (Instance != null)
				throw new Exception("Creation of multiple instances of NinjaGame not supported");
			Instance = this;

			programArguments = args;

			graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = 1280;
			graphics.PreferredBackBufferHeight = 720;
			Content = new ContentPipeline.RawContentManager(Services);
			Content.RootDirectory = "Content";
						
			random = new Random();

			//Game Components
			inputManager = new InputManager(this);
			inputManager.UpdateOrder = 0;
			Components.Add(inputManager);

			screenManager = new ScreenManager(this);
			screenManager.UpdateOrder = 1;
			Components.Add(screenManager);

			AudioManager = new AudioManager();
		}

		public System.Reflection.Assembly GetAssembly()
		{
			return this.GetType().Assembly;
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			
			spriteBatch = new SpriteBatch(GraphicsDevice);

			whiteTexture = new Texture2D(GraphicsDevice, 1, 1);
			whiteTexture.SetData(new Color[] { Color.White });
			
			particleRenderer = new ProjectMercury.Renderers.SpriteBatchRenderer() { GraphicsDeviceService = Graphics };
			particleRenderer.LoadContent(Content);
		}

		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Black);

			base.Draw(gameTime);
		}

		protected override void Update(GameTime gameTime)
		{
			AudioManager.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

			base.Update(gameTime);
		}
	}
}
