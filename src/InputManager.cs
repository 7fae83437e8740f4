/*
 * Keeps the current and previous gamepad and keyboard state for four player slots and answers
 * edge-triggered questions: whether a button, key or thumbstick direction became active between
 * the last two updates. Update runs once per game update and shifts each current state into the
 * previous slot before reading new ones, so every query compares two consecutive frames. The
 * constructor registers the instance as a game service. The public properties expose the four-slot
 * arrays through ArrayWrapper rather than handing out the arrays themselves.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Utility;
namespace HalloweenGame
{
    public class InputManager : GameComponent
    {
        // for a gamepad
        protected GamePadState[] currentGamePadStates;
        protected GamePadState[] previousGamePadStates;
        /// <summary>
        /// The wrappers are built once over these same arrays, so they show the values Update
        /// writes in place.
        /// </summary>
        protected ArrayWrapper<GamePadState> currentGamePadStatesWrapper;
        protected ArrayWrapper<GamePadState> previousGamePadStatesWrapper;

        // used for a keyboard
        protected KeyboardState[] currentKeyboardStates;
        protected KeyboardState[] previousKeyboardStates;
        protected ArrayWrapper<KeyboardState> currentKeyboardStatesWrapper;
        protected ArrayWrapper<KeyboardState> previousKeyboardStatesWrapper;

        /// <summary>
        /// IndependentAxes is the starting dead zone passed to every GamePad.GetState call; a new
        /// value takes effect at the next Update.
        /// </summary>
        protected GamePadDeadZone gamePadDeadZone = GamePadDeadZone.IndependentAxes;

        /// <summary>
        /// determines how analog sticks are processed
        /// </summary>
        public GamePadDeadZone GamePadDeadZone
        {
            get { return gamePadDeadZone; }
            set { gamePadDeadZone = value; }
        }

        public ArrayWrapper<GamePadState> CurrentGamePadStates
        {
            get { return currentGamePadStatesWrapper; }
        }

        public ArrayWrapper<GamePadState> PreviousGamePadStates
        {
            get { return previousGamePadStatesWrapper; }
        }

        public ArrayWrapper<KeyboardState> CurrentKeyboardStates
        {
            get { return currentKeyboardStatesWrapper; }
        }

        public ArrayWrapper<KeyboardState> PreviousKeyboardStates
        {
            get { return previousKeyboardStatesWrapper; }
        }

        public InputManager(Game game)
            : base(game)
        {
            // There are four slots, one per PlayerIndex value, and every query loop and Update
            // assume this length.
            currentGamePadStates = new GamePadState[4];
            previousGamePadStates = new GamePadState[4];

            currentGamePadStatesWrapper = new ArrayWrapper<GamePadState>(currentGamePadStates);
            previousGamePadStatesWrapper = new ArrayWrapper<GamePadState>(previousGamePadStates);

            currentKeyboardStates = new KeyboardState[4];
            previousKeyboardStates = new KeyboardState[4];

            currentKeyboardStatesWrapper = new ArrayWrapper<KeyboardState>(currentKeyboardStates);
            previousKeyboardStatesWrapper = new ArrayWrapper<KeyboardState>(previousKeyboardStates);

            // Registered under the InputManager type so other code can fetch it from
            // game.Services.
            game.Services.AddService(typeof(InputManager), this);
        }

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < 4; ++i)
            {
                // Previous must be copied before current is overwritten; reversing these lines
                // would make both slots equal, and no press would ever count as new.
                previousGamePadStates[i] = currentGamePadStates[i];
                currentGamePadStates[i] = GamePad.GetState((PlayerIndex)i, gamePadDeadZone);

                previousKeyboardStates[i] = currentKeyboardStates[i];
                // Keyboard state is also read per player index, so a key press is tracked
                // separately in each of the four slots.
                currentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// Checks all four players. The single | evaluates every call rather than stopping at the
        /// first true one, which changes nothing here since the calls have no side effects.
        /// </summary>
        public bool IsNewButtonPress(Buttons button)
        {
            return    IsNewButtonPress(button, 0)
                    | IsNewButtonPress(button, 1)
                    | IsNewButtonPress(button, 2)
                    | IsNewButtonPress(button, 3);
        }

        public bool IsNewButtonPress(Buttons button, int playerIndex)
        {
            // An index of -1 stands for any player and gives the same result as the overload
            // without an index.
            if (playerIndex == -1)
            {
                return IsNewButtonPress(button, 0)
                    | IsNewButtonPress(button, 1)
                    | IsNewButtonPress(button, 2)
                    | IsNewButtonPress(button, 3);
            }

            // A press counts only when the pad was connected in both frames and the button went
            // from up to down. A pad plugged in while the button is held reports no press, and a
            // held button reports true for one update only.
            if (   PreviousGamePadStates[playerIndex].IsConnected
                && PreviousGamePadStates[playerIndex].IsButtonUp(button)
                && CurrentGamePadStates[playerIndex].IsConnected
                && CurrentGamePadStates[playerIndex].IsButtonDown(button))
            {
                return true;
            }

            return false;
        }

        public bool IsNewKeyPress(Keys key)
        {
            return  IsNewKeyPress(key, 0)
                    | IsNewKeyPress(key, 1)
                    | IsNewKeyPress(key, 2)
                    | IsNewKeyPress(key, 3);
        }

        public bool IsNewKeyPress(Keys key, int playerIndex)
        {
            if (playerIndex == -1)
            {
                return IsNewKeyPress(key, 0)
                    | IsNewKeyPress(key, 1)
                    | IsNewKeyPress(key, 2)
                    | IsNewKeyPress(key, 3);
            }

            // Unlike the gamepad check, no connection test applies here; a key held across updates
            // reports true only on the first update in which it is down.
            if (PreviousKeyboardStates[playerIndex].IsKeyUp(key)
                && CurrentKeyboardStates[playerIndex].IsKeyDown(key))
            {
                return true;
            }

            return false;
        }

        public bool IsNewThumbstickDirection(Thumbstick thumbstick, ThumbstickDirection thumbstickDirection)
        {
            return    IsNewThumbstickDirection(thumbstick, thumbstickDirection, 0)
                    | IsNewThumbstickDirection(thumbstick, thumbstickDirection, 1)
                    | IsNewThumbstickDirection(thumbstick, thumbstickDirection, 2)
                    | IsNewThumbstickDirection(thumbstick, thumbstickDirection, 3);
        }

        public bool IsNewThumbstickDirection(Thumbstick thumbstick, ThumbstickDirection thumbstickDirection, int playerIndex)
        {
            if (playerIndex == -1)
            {
                return    IsNewThumbstickDirection(thumbstick, thumbstickDirection, 0)
                        | IsNewThumbstickDirection(thumbstick, thumbstickDirection, 1)
                        | IsNewThumbstickDirection(thumbstick, thumbstickDirection, 2)
                        | IsNewThumbstickDirection(thumbstick, thumbstickDirection, 3);
            }

            // Each case is an edge test on one stick axis against a 0.25 threshold, true only in
            // the update where the value crosses it. Example for Up: previous Y 0.2 and current Y
            // 0.6 gives true. On the next update previous is 0.6, so it gives false until the
            // stick drops back to 0.25 or below and rises again.
            switch (thumbstickDirection)
            {
                case ThumbstickDirection.Up:

                    // Any thumbstick value other than Left reads the right stick.
                    if (thumbstick == Thumbstick.Left)
                    {
                        if (CurrentGamePadStates[playerIndex].ThumbSticks.Left.Y > 0.25 && PreviousGamePadStates[playerIndex].ThumbSticks.Left.Y <= 0.25)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (CurrentGamePadStates[playerIndex].ThumbSticks.Right.Y > 0.25 && PreviousGamePadStates[playerIndex].ThumbSticks.Right.Y <= 0.25)
                        {
                            return true;
                        }
                    }

                    return false;

                case ThumbstickDirection.Down:

                    if (thumbstick == Thumbstick.Left)
                    {
                        if (CurrentGamePadStates[playerIndex].ThumbSticks.Left.Y < -0.25 && PreviousGamePadStates[playerIndex].ThumbSticks.Left.Y >= -0.25)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (CurrentGamePadStates[playerIndex].ThumbSticks.Right.Y < -0.25 && PreviousGamePadStates[playerIndex].ThumbSticks.Right.Y >= -0.25)
                        {
                            return true;
                        }
                    }

                    return false;

                case ThumbstickDirection.Left:

                    if (thumbstick == Thumbstick.Left)
                    {
                        if (CurrentGamePadStates[playerIndex].ThumbSticks.Left.X < -0.25 && PreviousGamePadStates[playerIndex].ThumbSticks.Left.X >= -0.25)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (CurrentGamePadStates[playerIndex].ThumbSticks.Right.X < -0.25 && PreviousGamePadStates[playerIndex].ThumbSticks.Right.X >= -0.25)
                        {
                            return true;
                        }
                    }

                    return false;

                // The default case handles Right and any other direction value.
                default:

                    if (thumbstick == Thumbstick.Left)
                    {
                        if (CurrentGamePadStates[playerIndex].ThumbSticks.Left.X > 0.25 && PreviousGamePadStates[playerIndex].ThumbSticks.Left.X <= 0.25)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (CurrentGamePadStates[playerIndex].ThumbSticks.Right.X > 0.25 && PreviousGamePadStates[playerIndex].ThumbSticks.Right.X <= 0.25)
                        {
                            return true;
                        }
                    }

                    return false;
            }
        }
    }
}
