using System;
using Microsoft.Xna.Framework;

namespace HalloweenGame
{
    /// <summary>
    /// Base screen with a fade state machine, where a transition position of 0 means hidden and 1
    /// means fully shown.
    /// </summary>
    public class GameScreen
    {
        TimeSpan transitionOnTime = TimeSpan.Zero;
        TimeSpan transitionOffTime = TimeSpan.Zero;

        /// <summary>
        /// true if this screen would block
        /// all other screens from receiving updates
        /// </summary>
        bool isPopup = false;
        /// <summary>
        /// Indicates if the screen has input focus
        /// </summary>
        bool hasFocus;
        /// <summary>
        /// True if the screen is kept, rather than
        /// removed, once it is hidden
        /// </summary>
        bool allowHiding;
        float transitionPosition;
        ScreenState screenState;
        ScreenManager screenManager;

        public bool IsPopup { get { return isPopup; } protected set { isPopup = value; } }
        public bool HasFocus { get { return hasFocus; } }
        public bool AllowHiding { get { return allowHiding; } protected set { allowHiding = value; } }
        public TimeSpan TransitionOnTime { get { return transitionOnTime; } protected set { transitionOnTime = value; } }
        public TimeSpan TransitionOffTime { get { return transitionOffTime; } protected set { transitionOffTime = value; } }
        public float TransitionPosition { get { return transitionPosition; } protected set { transitionPosition = value; } }
        public ScreenState ScreenState { get { return screenState; } set { screenState = value; } }
        public ScreenManager ScreenManager { get { return screenManager; } set { screenManager = value; } }

        public bool Unique { get; protected set; }

        /// <summary>
        /// Being covered overrides any state each frame. The virtual Update is still called
        /// afterwards whatever the state, including Hidden.
        /// </summary>
        public void Update(GameTime gameTime, bool hasFocus, bool isCovered)
        {
            this.hasFocus = hasFocus;

            // If the screen is covered by another, it should transition off
            if (isCovered)
                screenState = ScreenState.TransitionOff;

            switch (screenState)
            {
                // A zero duration jumps straight to fully on, which also avoids dividing by zero.
                // Otherwise each frame adds its share of the duration, so 16 ms frames over 250 ms
                // add 0.064 each.
                case ScreenState.TransitionOn:
                    // Fade in 100%
                    if (transitionOnTime == TimeSpan.Zero)
                        transitionPosition = 1.0f;
                    else
                        transitionPosition +=
                            (float)(gameTime.ElapsedGameTime.TotalMilliseconds /
                            transitionOnTime.TotalMilliseconds);

                    // Once finished fading, move to active state
                    if (transitionPosition >= 1.0f)
                    {
                        transitionPosition = 1.0f;
                        screenState = ScreenState.Active;
                    }
                    break;
                case ScreenState.TransitionOff:
                    // Fading out
                    if (transitionOffTime == TimeSpan.Zero)
                        transitionPosition = 0;
                    else
                        transitionPosition -=
                            (float)(gameTime.ElapsedGameTime.TotalMilliseconds 
                            / transitionOffTime.TotalMilliseconds);

                    // Screen is completely hidden now
                    if (transitionPosition <= 0.0f)
                    {
                        // Clamp so the position stays in the range 0 to 1. The screen is only kept
                        // after hiding if allowHiding is set.
                        transitionPosition = 0;
                        screenState = ScreenState.Hidden;
                        // If it is flagged to be removed, just do that
                        if (!allowHiding)
                            this.ScreenManager.RemoveScreen(this);
                    }
                    break;
                // Hidden screens kept by allowHiding, and waiting screens, fade back in once
                // nothing covers them.
                case ScreenState.Waiting:
                case ScreenState.Hidden:
                    // Start transitioning on once it is no longer covered
                    if (!isCovered)
                        screenState = ScreenState.TransitionOn;
                    break;
            }

            Update(gameTime);
        }

        /// <summary>
        /// Kills the screen, with optional transition period
        /// </summary>
        /// <param name="allowTransition">true to have a transition out</param>
        public void ExitScreen(bool allowTransition)
        {
            // If we don't have a transition out, remove now
            if (!allowTransition || TransitionOffTime == TimeSpan.Zero)
            {
                // With no transition, the screen is removed at once and its state is left
                // unchanged.
                this.ScreenManager.RemoveScreen(this);
                return;
            }

            // Start the transition and give it a chance to finish
            // before it gets removed. We don't want to lose loaded 
            // content before a transition is finished.
            allowHiding = false;
            // Clearing allowHiding makes the TransitionOff branch remove the screen once it
            // reaches Hidden.
            screenState = ScreenState.TransitionOff;
        }

        /// <summary>
        /// Load content and prepare state for processing.
        /// </summary>
        public virtual void LoadContent()
        {
        }

        /// <summary>
        /// Unload attached content when finished.
        /// </summary>
        public virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Respond to frame updates.
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Respond to draw calls.
        /// </summary>
        public virtual void Draw()
        {
        }
    }
}
