/*
 * Runs the active level and swaps levels behind a visual transition. Update advances the level; on
 * failure or ForceReset it queues a reload from the checkpoint, and on completion it queues the
 * next level along with a save. Draw then renders the queued level into the second render target,
 * promotes it to current, and starts the transition from the old image to the new one. Update also
 * pushes the speech, pause, trial-upgrade and ending screens. Play time and pumpkin totals live in
 * HalloweenGlobals and are seeded by the constructor.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using HalloweenGame.Actors;

namespace HalloweenGame
{
	public class PlayScreen : GameScreen
	{
		const float TRANSITION_DURATION = 2.0f;

		/// <summary>
		/// Stays true during the whole reload transition and is cleared only when that transition
		/// finishes.
		/// </summary>
		public bool ForceReset { get; set; }

		// state
		bool disableInput;

		// contents
		GameLevel currentLevel;
		/// <summary>
		/// Set by Update and consumed by the next Draw, so it is non-null only between those two
		/// calls.
		/// </summary>
		GameLevel nextLevel;

		/// <summary>
		/// Holds the last frame drawn of the playing level, which becomes the outgoing image of the
		/// next transition.
		/// </summary>
		RenderTarget2D currentRenderTarget;
		RenderTarget2D nextRenderTarget;

		TransitionManager transitionManager;

		// transition state
		bool transitioning;
		/// <summary>
		/// The save waits until the transition's midpoint instead of running when the level
		/// completes.
		/// </summary>
		bool needTransitionSave;

		// speech
		bool startSpeech = false;
		bool legendSpeech = false;
		bool hurrySpeech = false;
		bool endingSpeech = false;

		// Upsell
		bool askForResetMessageBox;
		/// <summary>
		/// Trial state from the previous update, compared each frame to catch the switch to the
		/// full version.
		/// </summary>
		bool previousTrialMode;

		public PlayScreen(string levelName)
			: this(levelName, 0, 0)
		{
		}

		/// <summary>
		/// Overwrites the shared totals, so constructing a PlayScreen resets or restores progress
		/// for the whole game.
		/// </summary>
		public PlayScreen(string levelName, float playTime, int pumpkins)
		{
			// Fade in/out takes a second.
			TransitionOnTime = TimeSpan.FromSeconds(1.0f);

			// Create the first level.
			this.levelName = levelName;
			HalloweenGlobals.TotalPlayTime = playTime;
			HalloweenGlobals.PumpkinsCollected = pumpkins;
		}

		string levelName;
		public override void LoadContent()
		{
			// Create the first level.
			currentLevel = new GameLevel(levelName, NinjaGame.Instance.Content);

			// Create the transition manager.
			transitionManager = new TransitionManager(NinjaGame.Instance.Content);

			// Create the render targets.
			var presentParams = ScreenManager.GraphicsDevice.PresentationParameters;
			// Both targets match the back buffer's size and format and have no depth buffer.
			currentRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, presentParams.BackBufferWidth, presentParams.BackBufferHeight, false, presentParams.BackBufferFormat, DepthFormat.None);
			nextRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice, presentParams.BackBufferWidth, presentParams.BackBufferHeight, false, presentParams.BackBufferFormat, DepthFormat.None);

			NinjaGame.Instance.AudioManager.LoadSong("1", "Audio/Music/One-eyed Maestro", NinjaGame.Instance.Content);
			NinjaGame.Instance.AudioManager.LoadSong("2", "Audio/Music/Not As It Seems", NinjaGame.Instance.Content);
			NinjaGame.Instance.AudioManager.LoadSong("3", "Audio/Music/Some Amount of Evil", NinjaGame.Instance.Content);

			NinjaGame.Instance.AudioManager.PlaySongs(new List<string>() { "1", "2", "3" }, 2.0f);

			previousTrialMode = Guide.IsTrialMode;
		}

		public override void UnloadContent()
		{
			currentRenderTarget.Dispose();
			nextRenderTarget.Dispose();
		}

		public override void Update(GameTime gameTime)
		{
			// Nothing advances, play time included, while another screen holds focus.
			if (!HasFocus)
				return;

			bool currentTrialMode = Guide.IsTrialMode;
			// Only the trial-to-full change raises the prompt; after that it is shown on every
			// update until it is answered.
			if (previousTrialMode && !currentTrialMode)
			{
				askForResetMessageBox = true;
			}
			previousTrialMode = currentTrialMode;

			if (askForResetMessageBox)
			{
				var result = SimpleMessageBox.ShowMessageBox((PlayerIndex)HalloweenGlobals.PlayerIndex, "Restart Game?", "The full version contains more levels and features, would you like to restart and play the full version now?", new List<string>() { "Play Full Version", "Keep Playing Trial Version" }, 0, MessageBoxIcon.None);
				// While the result is null the method returns here, so the level is frozen until
				// the prompt is answered.
				if(result != null)
				{
					switch(result.Value)
					{
						case 0: askForResetMessageBox = false; ScreenManager.AddScreen(new MainMenuScreen()); ExitScreen(true); break;
						case 1: askForResetMessageBox = false; break;
					}
				}

				return;
			}

			// Update the time.
			HalloweenGlobals.TotalPlayTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

			var input = NinjaGame.Instance.InputManager;
			int playerIndex = HalloweenGlobals.PlayerIndex;
			if (!disableInput)
			{
				// Pauses on a gamepad disconnect, a Start press, or Enter on PC.
				if (input.PreviousGamePadStates[playerIndex].IsConnected && !input.CurrentGamePadStates[playerIndex].IsConnected ||
					(input.IsNewButtonPress(Buttons.Start, playerIndex) || (HalloweenGame.IsPC && input.IsNewKeyPress(Keys.Enter))))
				{
					ScreenManager.AddScreen(new PauseScreen(this));
				}
			}

			// If currently transitioning,
			if (transitioning)
			{
				transitionManager.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

				// at halfway point, save a game if possible.
				if (needTransitionSave)
				{
					// Position counts down to 0, so 0.5 is the halfway point; clearing the flag
					// first makes the save run once.
					if (transitionManager.Position <= 0.5f)
					{
						needTransitionSave = false;
						// Without a valid storage device the save is skipped for this level.
						if (HalloweenGlobals.SaveDevice.HasValidStorageDevice)
							HalloweenGlobals.SaveDevice.Save(HalloweenGlobals.SAVE_CONTAINER_NAME, HalloweenGlobals.SAVE_FILE_NAME, HalloweenGame.SaveGame);
					}
				}

				// Check after transition.
				if (transitionManager.Position <= 0)
				{
					ForceReset = false;
					transitioning = false;
				}
			}
			// Else update the current level.
			else
			{
				// If we havent shown the start speech, show it.
				if (!startSpeech)
				{
					// Each speech fires once per PlayScreen and returns before the level updates
					// this frame.
					if (currentLevel.CurrentLevel == "level_01" || currentLevel.CurrentLevel == "trial_level_01")
					{
						ScreenManager.AddScreen(new SpeechScreen(SpeechEvent.Start));
						startSpeech = true;
						return;
					}
				}
				if (!legendSpeech)
				{
					if (currentLevel.CurrentLevel == "level_05" || currentLevel.CurrentLevel == "trial_level_05")
					{
						ScreenManager.AddScreen(new SpeechScreen(SpeechEvent.Legend));
						legendSpeech = true;
						return;
					}
				}

				if (!hurrySpeech)
				{
					if (currentLevel.CurrentLevel == "level_10" || currentLevel.CurrentLevel == "trial_level_10")
					{
						ScreenManager.AddScreen(new SpeechScreen(SpeechEvent.Hurry));
						hurrySpeech = true;
						return;
					}
				}

				currentLevel.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

				// Check for fail/complete.
				if (currentLevel.LevelFailed || ForceReset)
				{
					// The reload uses the checkpoint constructor, and needTransitionSave stays
					// false, so a restart after death does not save.
					currentLevel.Cleanup();

					// start reloading the current level.
					transitioning = true;
					nextLevel = new GameLevel(currentLevel.CurrentLevel, currentLevel.CurrentCheckpoint, NinjaGame.Instance.Content);
				}
				else if (currentLevel.LevelComplete)
				{
					// update pumpkin count.
					HalloweenGlobals.PumpkinsCollected += currentLevel.PumpkinsCollected;

					currentLevel.Cleanup();

					// Start the next level.
					if (!string.IsNullOrEmpty(currentLevel.NextLevel))
					{
						// The trial's last level leads to the purchase screen instead of a
						// transition.
						if (currentLevel.NextLevel == "end_of_trial")
						{
							ScreenManager.AddScreen(new PurchaseSplashScreen());
							ExitScreen(true);
						}
						else
						{
							transitioning = true;
							needTransitionSave = true;

							// Set before the midpoint save so the saved file names the level about
							// to be played.
							HalloweenGlobals.CurrentLevelName = currentLevel.NextLevel;
							nextLevel = new GameLevel(currentLevel.NextLevel, NinjaGame.Instance.Content);
						}
					}
				}
				// Check ending
				else if (currentLevel.GameComplete && !endingSpeech)
				{
					// Disabling input keeps the pause screen from opening over the ending.
					disableInput = true;
					ScreenManager.AddScreen(new EndingSpeechScreen());
					endingSpeech = true;
				}
			}
		}

		public override void Draw()
		{
			SpriteBatch spriteBatch = NinjaGame.Instance.SpriteBatch;

			// If currently transitioning,
			if (transitioning)
			{
				// If we have a second level loaded,
				if (nextLevel != null)
				{
					// Renders one frame of the new level and then promotes it; this runs once, on
					// the first Draw after the level is queued.
					spriteBatch.GraphicsDevice.SetRenderTarget(nextRenderTarget);
					spriteBatch.GraphicsDevice.Clear(new Color(100, 149, 237, 255));

					nextLevel.Draw(spriteBatch);

					spriteBatch.GraphicsDevice.SetRenderTarget(null);
					
					
					currentLevel = nextLevel;
					nextLevel = null;
					
					// currentRenderTarget still holds the old level's last frame, so the
					// transition runs from the old image to the new one.
					transitionManager.StartTransition(TRANSITION_DURATION, currentRenderTarget, nextRenderTarget);
				}

				spriteBatch.GraphicsDevice.Clear(Color.Black);

				transitionManager.Draw(spriteBatch);
			}
			// Else draw the current level only.
			else
			{
				// Drawing through the target keeps a copy of the latest frame ready for the next
				// transition.
				spriteBatch.GraphicsDevice.SetRenderTarget(currentRenderTarget);
				spriteBatch.GraphicsDevice.Clear(new Color(100, 149, 237, 255));

				currentLevel.Draw(spriteBatch);

				spriteBatch.GraphicsDevice.SetRenderTarget(null);
				
				
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
				spriteBatch.Draw(currentRenderTarget, Vector2.Zero, Color.White);
				spriteBatch.End();
			}

			// Draw a transition overlay
			if (ScreenState == ScreenState.TransitionOn)
			{
				spriteBatch.Begin();

				// Alpha is 1 minus TransitionPosition, so the screen is black at 0 and fully
				// visible at 1.
				spriteBatch.Draw(NinjaGame.Instance.WhiteTexture,
					new Rectangle(0, 0, 1280, 720),
					new Color(0, 0, 0, 1.0f - TransitionPosition));

				spriteBatch.End();
			}
		}
	}
}
