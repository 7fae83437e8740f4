using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace HalloweenGame
{
	/// <summary>
	/// Keeps screens in a list whose last entry is the topmost. Update walks from the top down, and
	/// Draw walks from the bottom up.
	/// </summary>
	public class ScreenManager : DrawableGameComponent
	{
		bool isInitialized;
		
		List<GameScreen> screens = new List<GameScreen>();
		List<GameScreen> screensToUpdate = new List<GameScreen>();

		public ScreenManager(Game game)
			: base(game)
		{
		}

		public override void Initialize()
		{
			base.Initialize();

			// Before this point AddScreen skips LoadContent, and the LoadContent pass loads every
			// screen already added.
			isInitialized = true;
		}

		protected override void LoadContent()
		{
			foreach (var screen in screens)
			{
				screen.LoadContent();
			}
		}

		protected override void UnloadContent()
		{
			foreach (var screen in screens)
			{
				screen.UnloadContent();
			}
		}

		public override void Update(GameTime gameTime)
		{
			// Update runs over a copy, so screens may add or remove screens while being updated.
			screensToUpdate.Clear();

			foreach (GameScreen screen in screens)
				screensToUpdate.Add(screen);

			GameScreen waitingScreen = null;
			bool screenTransitioningOff = false;

			// Loop as long as there are screens waiting to be updated.
			bool screenHasFocus = Game.IsActive;
			bool coveredByOtherScreen = false;
			while (screensToUpdate.Count > 0)
			{
				// Pop the topmost screen off the waiting list.
				GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
				screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

				// Remember the topmost screen that is waiting to start.
				if (screen.ScreenState == ScreenState.Waiting)
				{
					// Only the topmost waiting screen is kept. Every screen below it is then
					// treated as covered and without focus.
					if (waitingScreen == null)
					{
						waitingScreen = screen;
						coveredByOtherScreen = true;
						screenHasFocus = false;
					}
					continue;
				}

				// Update the screen.
				if (screen.ScreenState == ScreenState.Hidden && waitingScreen != null)
					continue;

				// While a screen waits, hidden screens below it are skipped.
				screen.Update(gameTime, screenHasFocus, coveredByOtherScreen);

				if (screen.ScreenState == ScreenState.TransitionOn ||
					screen.ScreenState == ScreenState.Active)
				{
					// The first screen from the top that is active or fading on takes focus, and
					// none below gets it. Only a non-popup covers the screens below.
					screenHasFocus = false;

					// If this is an active non-popup, inform any subsequent
					// screens that they are covered by it.
					if (!screen.IsPopup)
						coveredByOtherScreen = true;
				}
				else if (screen.ScreenState == ScreenState.TransitionOff)
				{
					screenTransitioningOff = true;
				}
			}

			// Start the waiting screen once no screen is transitioning off.
			if (waitingScreen != null && !screenTransitioningOff)
				waitingScreen.Update(gameTime, true, false);
		}

		public override void Draw(GameTime gameTime)
		{
			foreach (GameScreen screen in screens)
			{
				// Waiting screens are not drawn until the manager starts them.
				if (screen.ScreenState == ScreenState.Hidden || screen.ScreenState == ScreenState.Waiting)
					continue;

				screen.Draw();
			}
		}

		public void AddScreen(GameScreen gameScreen)
		{
			// For a Unique screen a second instance of the same type is dropped silently. It gets
			// no ScreenManager and loads no content.
			if (gameScreen.Unique)
			{
				var type = gameScreen.GetType();
				foreach (var screen in screens)
				{
					//If we already have an instance of this type dont add a new one
					if (screen.GetType() == type)
						return;
				}
			}

			gameScreen.ScreenManager = this;
			// A popup starts fading in at once. Other screens wait until no screen is
			// transitioning off.
			if (gameScreen.IsPopup)
				gameScreen.ScreenState = ScreenState.TransitionOn;
			else
				gameScreen.ScreenState = ScreenState.Waiting;

			// If we have a graphics device, tell the screen to load content.
			if (isInitialized)
			{
				gameScreen.LoadContent();
			}

			screens.Add(gameScreen);
		}

		public void RemoveScreen(GameScreen gameScreen)
		{
			if (isInitialized)
				gameScreen.UnloadContent();

			screens.Remove(gameScreen);
			// Also removed from the working copy, so a screen removed during Update is not updated
			// later that frame.
			screensToUpdate.Remove(gameScreen);
		}
	}
}
