/*
 * Runs the player character of a platformer. Each frame, UpdateActor rebuilds a set of input flags
 * from keyboard and gamepad, adds gravity, and moves the player through the level's tile
 * collision. It then sets the wall, ground and ceiling flags and checks the player's box against
 * every level actor: platforms, switches, doors, hazards, pickups and trigger regions. The nested
 * Idle, Walk, Fall, Jump and Dead states read those shared flags, along with velocityScale and
 * velocity, and each returns the name of the next state. The Dead state hands the visuals to
 * PlayerPieces, which copies the skeleton's bone pose and throws the parts apart.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ProjectMercury;
using Demina;

namespace HalloweenGame.Actors
{
    /// <summary>
    /// The player actor: it owns its state machine, collision flags, sounds, dust effect and death
    /// pieces, and it exposes completion and death flags for the code that drives the level.
    /// </summary>
    public class Player : Actor
    {
        /// <summary>
        /// When true, UpdatePlayerAction returns with no flags set, so the states see no movement,
        /// jump or interact input.
        /// </summary>
        public bool DisablePlayerControl { get; set; }
        /// <summary>
        /// Set only when interact is pressed while a Door is the current interact actor; nothing in
        /// this class clears it.
        /// </summary>
        public bool LevelComplete { get; protected set; }

        /// <summary>
        /// Set in two ways: by falling below the map in UpdateActor, or by DeadState once its fade
        /// finishes.
        /// </summary>
        public bool IsDead { get; protected set; }

        /// <summary>
        /// Set when the player overlaps an enabled Coin, which is disabled at the same moment.
        /// </summary>
        public bool GameComplete { get; protected set; }

        /// <summary>
        /// When false, UpdateActor adds no gravity and skips its fall-speed clamp; DeadState turns
        /// it off so the player stays put while dying.
        /// </summary>
        public bool ApplyGravity { get; set; }

        /// <summary>
        /// The skeleton parts that fly apart on death; they stay idle until DeadState calls Enable.
        /// </summary>
        public PlayerPieces Pieces { get; protected set; }

        // Movement constants.
        private const float JUMP_VELOCITY = -1080.0f;
        /// <summary>
        /// Added to Y velocity every second once the jump button is released. From the full -1080
        /// it needs 1080 / 7200 = 0.15 s to reach zero, and gravity also helps.
        /// </summary>
        private const float JUMP_STOP_DECELERATION = 7200.0f;
        /// <summary>
        /// At 60 frames per second one frame adds 1200, well over MAX_VELOCITY, so ground speed
        /// reaches its cap in a single frame.
        /// </summary>
        private const float FAST_GROUND_ACCELERATION = 72000.0f;
        /// <summary>
        /// At 60 frames per second one frame adds 900, so air control also reaches the cap in one
        /// frame.
        /// </summary>
        private const float FAST_AIR_ACCELERATION = 54000.0f;

        /// <summary>
        /// States multiply this by velocityScale, so a half-tilted stick caps speed at 210.
        /// </summary>
        private const float MAX_VELOCITY = 420.0f;
        /// <summary>
        /// Downward cap; Y grows downward, since jumps use negative velocity.
        /// </summary>
        private const float MAX_FALL_VELOCITY = 1500.0f;

        /// <summary>
        /// From 420 the player stops in 420 / 3600 ≈ 0.117 s, about 7 frames at 60 fps.
        /// </summary>
        private const float GROUND_DECELERATION = 3600.0f;
        /// <summary>
        /// Half the ground value, so drifting in the air takes about 0.233 s to stop from full
        /// speed.
        /// </summary>
        private const float AIR_DECELERATION = 1800.0f;

        /// <summary>
        /// How long the interact prompt outlives the last overlap with a switch or door; each
        /// overlapping frame resets it to this value.
        /// </summary>
        private const float INTERACT_TIME = 0.25f;

        // Keep track of the current player action.
        private PlayerAction playerAction;

        // Keep track of the platform we're on if we are on a moving platform.
        private MovingPlatform platform;

        // The game level this player is currently in.
        private GameLevel gameLevel;

        // 0.0f if no direction held, 1.0f if fully right, -1.0f if fully left.
        private float velocityScale;

        /// <summary>
        /// Raw offset, scaled by spriteScale in the constructor to (0, -87.5), so the button is
        /// drawn above the player's position.
        /// </summary>
        private Vector2 interactOffset = new Vector2(0.0f, -1750.0f);
        private float interactScale = 1.0f;
        private Texture2D bButtonTexture;

        /// <summary>
        /// Triggered at the feet on landing in FallState, advanced at the start of UpdateActor and
        /// rendered at the end of Draw.
        /// </summary>
        private ParticleEffect dustEffect;

        /// <summary>
        /// Set by DeadState.EnterState and never cleared here; it blocks input and keeps a second
        /// hazard from replaying the death sound or state change.
        /// </summary>
        private bool isDying;

        /// <summary>
        /// The Switch or Door the player last stood on; Draw shows the button prompt while it is
        /// non-null.
        /// </summary>
        private Actor interactActor;

        /// <summary>
        /// Countdown for interactActor; when it reaches zero the actor is dropped.
        /// </summary>
        private float interactSeconds;

        // Collision flags.
        private bool onGround;
        /// <summary>
        /// Rebuilt from scratch on every UpdateActor; the states read them, and JumpState also
        /// clears onGround directly.
        /// </summary>
        private bool onLeftWall;
        private bool onRightWall;
        private bool onCeiling;

        /// <summary>
        /// Sets the scale and collision box, registers the five states, loads animations, sounds
        /// and the dust effect, and starts in idle.
        /// </summary>
        public Player(Vector2 position, GameLevel gameLevel, ContentManager contentManager)
        {
            // Same sort order as PlayerPieces, so both layers draw at one depth.
            DrawSortOrder = 5000;

            // Built before the states because DeadState reaches it through player.Pieces.
            Pieces = new PlayerPieces(this, contentManager);

            ApplyGravity = true;

            this.position = position;
            this.gameLevel = gameLevel;

            const float spriteScale = 0.05f;

            scale = new Vector2(spriteScale);
            // 500 × 2300 scaled by 0.05 gives a 25 × 115 collision box.
            dimensions = new Vector2(500.0f, 2300.0f) * spriteScale;
            // Becomes (-10, -2.5); PlayerPieces.Enable mirrors its X when the player faces away
            // from Right.
            DrawOffset = new Vector2(-200.0f, -50.0f) * spriteScale;

            interactOffset *= spriteScale;

            // Setup the player's states (FSM).
            AddState("idle", new IdleState(this));
            AddState("jump", new JumpState(this));
            AddState("fall", new FallState(this));
            AddState("walk", new WalkState(this));
            AddState("dead", new DeadState(this));
            // Must run after AddState, since it looks up a state that has already been registered.
            SetState("idle");

            bButtonTexture = contentManager.Load<Texture2D>("Graphics/button_b");

            // Pumpkin-head mode swaps in a different animation set for the four movement
            // animations; the dead animation is shared.
            if (HalloweenGlobals.PumpkinHeadMode)
            {
                animationPlayer.AddAnimation("idle", contentManager.Load<Animation>("Graphics/Animations/Bluebones/jack_idle"));
                animationPlayer.AddAnimation("run", contentManager.Load<Animation>("Graphics/Animations/Bluebones/jack_run"));
                animationPlayer.AddAnimation("jump", contentManager.Load<Animation>("Graphics/Animations/Bluebones/jack_jump"));
                animationPlayer.AddAnimation("fall", contentManager.Load<Animation>("Graphics/Animations/Bluebones/jack_fall"));
            }
            else
            {
                animationPlayer.AddAnimation("idle", contentManager.Load<Animation>("Graphics/Animations/Bluebones/idle"));
                animationPlayer.AddAnimation("run", contentManager.Load<Animation>("Graphics/Animations/Bluebones/run"));
                animationPlayer.AddAnimation("jump", contentManager.Load<Animation>("Graphics/Animations/Bluebones/jump"));
                animationPlayer.AddAnimation("fall", contentManager.Load<Animation>("Graphics/Animations/Bluebones/fall"));
            }

            animationPlayer.AddAnimation("dead", contentManager.Load<Animation>("Graphics/Animations/Bluebones/dead"));

            // Lets animation keyframes drive footstep sounds, so steps match the run cycle rather
            // than a timer.
            animationPlayer.KeyframeTriggerEvent += new KeyframeTriggerEventHandler(animationPlayer_KeyframeTriggerEvent);

            animationPlayer.StartAnimation("idle");

            // Load sounds.
            NinjaGame.Instance.AudioManager.LoadSound("footstep1", "Audio/footstep_1", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("footstep2", "Audio/footstep_1", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("footstep3", "Audio/footstep_1", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("footstep4", "Audio/footstep_1", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("halloweentreasure", "Audio/halloween_treasure", contentManager);

            // Played at half volume on landing.
            NinjaGame.Instance.AudioManager.LoadSound("thump", "Audio/thump", contentManager);

            // The nine voice lines make up the pool that PlaySound draws from on any death.
            NinjaGame.Instance.AudioManager.LoadSound("blimey", "Audio/blimey", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("damnedbloodywitches", "Audio/damnedbloodywitches", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("goingtoleaveamark", "Audio/goingtoleaveamark", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("ineedsomerum", "Audio/ineedsomerum", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("longswimback", "Audio/longswimback", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("ouch", "Audio/ouch", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("shivermetimbers", "Audio/shivermetimbers", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("walktheplank", "Audio/walktheplank", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("wellblowmedown", "Audio/wellblowmedown", contentManager);
            NinjaGame.Instance.AudioManager.LoadSound("wheredidiputmehat", "Audio/wheredidiputmehat", contentManager);

            dustEffect = contentManager.Load<ParticleEffect>("Graphics/Particles/dust_effect");
            // The effect is initialised first and then given its content.
            dustEffect.Initialise();
            dustEffect.LoadContent(contentManager);
        }

        /// <summary>
        /// Responds only to the trigger string "footstep"; any other keyframe trigger is ignored.
        /// </summary>
        void animationPlayer_KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            if (e.TriggerString == "footstep")
            {
                PlaySound(SoundEvent.Footstep);
            }
        }

        /// <summary>
        /// Maps a game event to a named sound. Switch, Coin and Door have no case, so they play
        /// nothing.
        /// </summary>
        private void PlaySound(SoundEvent soundEvent)
        {
            switch (soundEvent)
            {
                case SoundEvent.Footstep:

                    // For a non-negative Next() value, the remainder picks one of cases 0 to 3.
                    int footstepChoice = NinjaGame.Instance.Random.Next() % 4;

                    switch (footstepChoice)
                    {
                        case 0:
                            NinjaGame.Instance.AudioManager.PlaySound("footstep1");
                            break;
                        case 1:
                            NinjaGame.Instance.AudioManager.PlaySound("footstep2");
                            break;
                        case 2:
                            NinjaGame.Instance.AudioManager.PlaySound("footstep3");
                            break;
                        case 3:
                            NinjaGame.Instance.AudioManager.PlaySound("footstep4");
                            break;
                    }

                    break;

                case SoundEvent.Land:

                    NinjaGame.Instance.AudioManager.PlaySound("thump", 0.5f);

                    break;

                case SoundEvent.Pumpkin:
                    NinjaGame.Instance.AudioManager.PlaySound("halloweentreasure");
                    break;

                // Every cause of death shares one random pool of voice lines.
                case SoundEvent.Spikes:
                case SoundEvent.Bat:
                case SoundEvent.Spider:
                case SoundEvent.Fire:
                case SoundEvent.Fall:
                    int deathSoundChoice = NinjaGame.Instance.Random.Next() % 9;

                    if (deathSoundChoice == HalloweenGlobals.LastDeathSound)
                    {
                        deathSoundChoice = (deathSoundChoice + 1) % 9;
                    }

                    // Kept on HalloweenGlobals rather than on the player, so the no-repeat rule
                    // also works across a freshly created Player.
                    HalloweenGlobals.LastDeathSound = deathSoundChoice;

                    switch (deathSoundChoice)
                    {
                        case 0:
                            NinjaGame.Instance.AudioManager.PlaySound("blimey");
                            break;
                        case 1:
                            NinjaGame.Instance.AudioManager.PlaySound("damnedbloodywitches");
                            break;
                        case 2:
                            NinjaGame.Instance.AudioManager.PlaySound("ineedsomerum");
                            break;
                        case 3:
                            NinjaGame.Instance.AudioManager.PlaySound("shivermetimbers");
                            break;
                        case 4:
                            NinjaGame.Instance.AudioManager.PlaySound("goingtoleaveamark");
                            break;
                        case 5:
                            NinjaGame.Instance.AudioManager.PlaySound("ouch");
                            break;
                        case 6:
                            NinjaGame.Instance.AudioManager.PlaySound("walktheplank");
                            break;
                        case 7:
                            NinjaGame.Instance.AudioManager.PlaySound("wellblowmedown");
                            break;
                        case 8:
                            NinjaGame.Instance.AudioManager.PlaySound("wheredidiputmehat");
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// The base call draws the animated sprite. A second batch with the same camera transform
        /// draws the B-button prompt, then the dust particles are rendered last so they sit on top.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Matrix transform)
        {
            base.Draw(spriteBatch, transform);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transform);

            if (interactActor != null)
            {
                // The origin is the centre of the texture, so the button is centred on position +
                // interactOffset.
                spriteBatch.Draw(bButtonTexture, position + interactOffset, null,
                    Color.White, 0.0f, 
                    new Vector2(bButtonTexture.Width / 2, bButtonTexture.Height / 2),
                    interactScale, SpriteEffects.None, 0.0f);
            }

            spriteBatch.End();

            NinjaGame.Instance.ParticleRenderer.RenderEffect(dustEffect, ref transform);
        }

        /// <summary>
        /// Each frame: input flags, interaction, gravity, tile collision and contact flags, then
        /// actor overlaps, then platform release and the check for falling out of the map. The
        /// states depend on the flags this method leaves behind.
        /// </summary>
        public override void UpdateActor(float deltaSeconds)
        {
            // Advanced before the zero-delta guard, so particles use the real frame time.
            dustEffect.Update(deltaSeconds);

            // Prevent infinite speed.
            if (deltaSeconds == 0.0f)
                deltaSeconds = 0.0001f;

            // If I'm standing on a platform, I need to move to match its position.
            if (platform != null)
            {
                // The platform the player stands on is updated from here, so its MoveThisFrame is
                // ready before it is added to the displacement below.
                platform.Update(deltaSeconds);
            }

            // Updates state of player controls, store in variables.
            UpdatePlayerAction();

            // Update the interaction reticle.
            if (interactActor != null)
            {
                // Interact on a Door ends the level. Any other actor that implements IInteractable
                // gets its Interact call, once per new press.
                if (playerAction.Contains(PlayerAction.InteractPressed))
                {
                    if (interactActor is Door)
                    {
                        LevelComplete = true;
                    }
                    else if (interactActor is IInteractable)
                    {
                        (interactActor as IInteractable).Interact();
                    }
                }

                // Counts down every frame. The overlap loop below refills it while the player
                // stays on the switch or door, so the prompt disappears 0.25 s after leaving it or
                // leaving the ground.
                interactSeconds -= deltaSeconds;

                if (interactSeconds <= 0.0f)
                {
                    interactActor = null;
                }
            }

            // Apply gravity to Y velocity.
            if (ApplyGravity)
            {
                // Only downward speed is clamped, so an upward jump velocity is never cut short
                // here.
                velocity.Y += gameLevel.Gravity * deltaSeconds;
                velocity.Y = Math.Min(MAX_FALL_VELOCITY, velocity.Y);
            }

            // Calculate final position this frame.
            var finalPosition = velocity * deltaSeconds;

            // Add that platform movement.
            if (platform != null)
            {
                finalPosition += platform.MoveThisFrame;
            }

            // Resolve level collisions.
            Vector2 levelResolution;
            // The level returns the part of the move it allows, together with flags for the sides
            // that were blocked; only that allowed part is applied to the position.
            var direction = gameLevel.FindCollision(position, dimensions, finalPosition, out levelResolution);

            position += levelResolution;

            // Setup flags.
            onGround = onCeiling = onLeftWall = onRightWall = false;
            // The else-if chains mean left beats right and up beats down, so at most one flag is
            // set per axis.
            if ((direction & Direction.Left) != 0)
                onLeftWall = true;
            else if ((direction & Direction.Right) != 0)
                onRightWall = true;
            if ((direction & Direction.Up) != 0)
                onCeiling = true;
            else if ((direction & Direction.Down) != 0)
                onGround = true;

            // If the AutoDropped flag is set, this frame counts as grounded, and the flag is
            // cleared so it applies only once.
            if (AutoDropped)
            {
                AutoDropped = false;
                onGround = true;
            }

            // Kill velocity when hitting walls and floors.
            if (onLeftWall || onRightWall)
                velocity.X = 0.0f;

            // Zeroing Y on a ceiling hit ends the upward motion at once, and gravity then pulls
            // the player back down.
            if (onGround || onCeiling)
                velocity.Y = 0.0f;

            // Handle collisions with actors in the game level.
            MovingPlatform standingOn = null;
            // Checks every level actor against the player's box. standingOn records whether a
            // platform was landed on during this pass.
            foreach (var actor in gameLevel.Actors)
            {
                // Check if we collided with something.
                Vector2 resolution;
                // The self-check keeps the player from colliding with itself; resolution is the
                // push that separates the two boxes.
                if (!actor.Equals(this) && Actor.TestBoundingBoxCollision(this, actor, out resolution))
                {
                    if (actor is MovingPlatform)
                    {
                        // Resolve.
                        Vector2 adjustedResolution;
                        // The platform's push is applied only if the level reports no tile
                        // collision for that push; otherwise the overlap is left as it is this
                        // frame.
                        if (gameLevel.FindCollision(position, dimensions, resolution, out adjustedResolution) == Direction.None)
                        {
                            position += resolution;

                            // The sign of the push tells the side: a negative X push means the
                            // player hit the platform's left side while moving right. X is tested
                            // before Y, so each platform changes only one axis per frame.
                            if (resolution.X < 0.0f && velocity.X > 0.0f)
                            {
                                velocity.X = 0.0f;
                            }
                            else if (resolution.X > 0.0f && velocity.X < 0.0f)
                            {
                                velocity.X = 0.0f;
                            }
                            else if (resolution.Y < 0.0f && velocity.Y > 0.0f)
                            {
                                // Landing on top, pushed up while falling. Gravity makes Y
                                // positive again on the next frame, so this branch fires every
                                // frame the player keeps standing on the platform.
                                velocity.Y = 0.0f;
                                onGround = true;

                                // The player-on event fires only when the player moves onto a
                                // different platform, not on each frame spent standing.
                                if (actor != platform)
                                {
                                    (actor as MovingPlatform).FirePlayerOnEvent(this);
                                    platform = actor as MovingPlatform;
                                }

                                standingOn = platform;
                            }
                            else if (resolution.Y > 0.0f && velocity.Y < 0.0f)
                            {
                                velocity.Y = 0.0f;
                            }
                        }
                    }
                    else if (actor is Switch)
                    {
                        // Needs ground contact and the player's centre X strictly inside the
                        // actor's width, treating actor.Position as its centre. For a switch at X
                        // = 100 with width 40, the player's X must be between 80 and 120.
                        if (onGround && 
                            position.X > actor.Position.X - actor.Dimensions.X / 2.0f &&
                            position.X < actor.Position.X + actor.Dimensions.X / 2.0f)
                        {
                            interactActor = actor;
                            interactSeconds = INTERACT_TIME;
                        }
                    }
                    else if (actor is Door)
                    {
                        if (onGround &&
                            position.X > actor.Position.X - actor.Dimensions.X / 2.0f &&
                            position.X < actor.Position.X + actor.Dimensions.X / 2.0f)
                        {
                            // Doors use the same rule as switches. If both overlap, whichever
                            // comes later in Actors is kept.
                            interactActor = actor;
                            interactSeconds = INTERACT_TIME;
                        }
                    }
                    else if (actor is Spider || (actor is Bat && (actor as Bat).Enabled) || actor is Spikes)
                    {
                        // Spiders and spikes always kill, bats only while enabled. Once DeadState
                        // has been entered, isDying keeps later overlaps from repeating the sound
                        // and state change.
                        if (!isDying)
                        {
                            if (actor is Spider)
                            {
                                PlaySound(SoundEvent.Spider);
                            }

                            if (actor is Bat)
                            {
                                PlaySound(SoundEvent.Bat);
                            }

                            if (actor is Spikes)
                            {
                                PlaySound(SoundEvent.Spikes);
                            }

                            SetState("dead");
                        }
                    }
                    else if (actor is FlameWall && (actor as FlameWall).Enabled)
                    {
                        if (!isDying)
                        {
                            // Flame walls kill only while enabled, with the same one-time guard.
                            PlaySound(SoundEvent.Fire);
                            SetState("dead");
                        }
                    }
                    else if (actor is Pumpkin && (actor as Pumpkin).Enabled)
                    {
                        // Disabling the pumpkin straight away means it is counted only once, even
                        // if the overlap lasts several frames.
                        PlaySound(SoundEvent.Pumpkin);
                        (actor as Pumpkin).Enabled = false;
                        // The level keeps the pumpkin total; the player only adds to it.
                        gameLevel.PumpkinsCollected++;
                    }
                    else if (actor is TriggerRegion && (actor as TriggerRegion).Enabled)
                    {
                        (actor as TriggerRegion).Trigger();
                    }
                    else if (actor is BatRegion)
                    {
                        (actor as BatRegion).PlayerInRegion = true;
                    }
                    else if (actor is Coin && (actor as Coin).Enabled)
                    {
                        // Disabling the coin right after setting the flag means this branch cannot
                        // run again for the same coin.
                        GameComplete = true;

                        (actor as Coin).Enabled = false;

                    }
                }
            }

            // The platform link survives only if the player landed on a platform during this same
            // pass; walking off or jumping clears it, so next frame no platform motion is added.
            if (!onGround || standingOn == null)
            {
                platform = null;
            }

            // Are we dead?
            if (position.Y > gameLevel.Map.Height * gameLevel.Map.TileHeight + dimensions.Y)
            {
                PlaySound(SoundEvent.Fall);
                IsDead = true;
            }
        }

        /// <summary>
        /// Rebuilds playerAction from nothing on every call. Because &amp;&amp; binds tighter than
        /// ||, keyboard checks happen only on PC, while gamepad checks happen everywhere.
        /// </summary>
        public void UpdatePlayerAction()
        {
            playerAction = PlayerAction.None;

            if (isDying || DisablePlayerControl)
            {
                return;
            }

            // Figure out the horizontal direction the player is holding.
            if (NinjaGame.IsPC && NinjaGame.Instance.InputManager.CurrentKeyboardStates[HalloweenGlobals.PlayerIndex].IsKeyDown(Keys.Left) ||
                NinjaGame.Instance.InputManager.CurrentGamePadStates[HalloweenGlobals.PlayerIndex].IsButtonDown(Buttons.DPadLeft))
            {
                // Digital input gives full speed. Whenever a direction flag is set, velocityScale
                // is set in the same branch, so the states never read a stale scale with a fresh
                // flag.
                velocityScale = -1.0f;
                playerAction |= PlayerAction.LeftHeld;
            }

            // An analog stick past the 0.1 dead zone overrides the scale with its tilt; for
            // example, -0.5 caps walking at 210.
            if (NinjaGame.Instance.InputManager.CurrentGamePadStates[HalloweenGlobals.PlayerIndex].ThumbSticks.Left.X < -0.1f)
            {
                velocityScale = NinjaGame.Instance.InputManager.CurrentGamePadStates[HalloweenGlobals.PlayerIndex].ThumbSticks.Left.X;
                playerAction |= PlayerAction.LeftHeld;
            }

            // Right is checked after left, so if both are held, both flags are set and
            // velocityScale ends up positive.
            if (NinjaGame.IsPC && NinjaGame.Instance.InputManager.CurrentKeyboardStates[HalloweenGlobals.PlayerIndex].IsKeyDown(Keys.Right) ||
                NinjaGame.Instance.InputManager.CurrentGamePadStates[HalloweenGlobals.PlayerIndex].IsButtonDown(Buttons.DPadRight))
            {
                velocityScale = 1.0f;
                playerAction |= PlayerAction.RightHeld;
            }

            if (NinjaGame.Instance.InputManager.CurrentGamePadStates[HalloweenGlobals.PlayerIndex].ThumbSticks.Left.X > 0.1f)
            {
                velocityScale = NinjaGame.Instance.InputManager.CurrentGamePadStates[HalloweenGlobals.PlayerIndex].ThumbSticks.Left.X;
                playerAction |= PlayerAction.RightHeld;
            }

            // Figure out if the player is pressing jump.
            if (NinjaGame.IsPC && NinjaGame.Instance.InputManager.IsNewKeyPress(Keys.Z, HalloweenGlobals.PlayerIndex) ||
                NinjaGame.Instance.InputManager.IsNewButtonPress(Buttons.A, HalloweenGlobals.PlayerIndex))
            {
                playerAction |= PlayerAction.JumpPressed;
            }

            if (NinjaGame.IsPC && NinjaGame.Instance.InputManager.CurrentKeyboardStates[HalloweenGlobals.PlayerIndex].IsKeyDown(Keys.Z) ||
                NinjaGame.Instance.InputManager.CurrentGamePadStates[HalloweenGlobals.PlayerIndex].IsButtonDown(Buttons.A))
            {
                playerAction |= PlayerAction.JumpHeld;
            }

            // A new B or X press triggers switches and doors in UpdateActor.
            if (NinjaGame.IsPC && NinjaGame.Instance.InputManager.IsNewKeyPress(Keys.X, HalloweenGlobals.PlayerIndex) ||
                NinjaGame.Instance.InputManager.IsNewButtonPress(Buttons.B, HalloweenGlobals.PlayerIndex))
            {
                playerAction |= PlayerAction.InteractPressed;
            }

            if ((NinjaGame.IsPC && NinjaGame.Instance.InputManager.CurrentKeyboardStates[HalloweenGlobals.PlayerIndex].IsKeyDown(Keys.X)) ||
                 NinjaGame.Instance.InputManager.CurrentGamePadStates[HalloweenGlobals.PlayerIndex].IsButtonDown(Buttons.B))
            {
                playerAction |= PlayerAction.InteractHeld;
            }
        }

        /// <summary>
        /// These helpers give the nested states read access to the current frame's flags.
        /// </summary>
        private bool LeftDirectionHeld()
        {
            return playerAction.Contains(PlayerAction.LeftHeld);
        }

        private bool RightDirectionHeld()
        {
            return playerAction.Contains(PlayerAction.RightHeld);
        }

        private bool JumpButtonPressed()
        {
            return playerAction.Contains(PlayerAction.JumpPressed);
        }

        private bool JumpButtonHeld()
        {
            return playerAction.Contains(PlayerAction.JumpHeld);
        }

        /// Player states.

        public abstract class PlayerState : ActorState
        {
            /// <summary>
            /// Nested classes can reach Player's private members, so every state changes velocity
            /// and flags directly through this reference.
            /// </summary>
            protected Player player;

            public PlayerState(Player p)
            {
                this.player = p;
            }
        }

        /// <summary>
        /// The resting state. Jump is checked first, then walk, then fall; it returns "idle" to
        /// stay.
        /// </summary>
        public class IdleState : PlayerState
        {
            public IdleState(Player p) : base(p) { }

            public override void EnterState(string previous)
            {
                // Clears any horizontal speed left over when the player comes to rest.
                player.velocity.X = 0;

                player.animationPlayer.TransitionToAnimation("idle", 0.2f);
            }

            public override void ExitState()
            {
            }

            public override string Update(float deltaSeconds)
            {
                if (player.JumpButtonPressed())
                    return "jump";

                if (player.LeftDirectionHeld() || player.RightDirectionHeld())
                    return "walk";

                if (player.onGround)
                {
                    return "idle";
                }
                return "fall";
            }
        }

        /// <summary>
        /// Ground movement: full acceleration toward the held direction, and otherwise slowing to a
        /// stop before going idle.
        /// </summary>
        public class WalkState : PlayerState
        {
            public WalkState(Player p) : base(p) { }

            public override void EnterState(string previous)
            {
                // Walking animation.
                player.animationPlayer.TransitionToAnimation("run", 0.1f);
            }

            public override void ExitState()
            {
            }

            public override string Update(float deltaSeconds)
            {
                // Falling state.
                if (!player.onGround) return "fall";

                // Jumping state.
                if (player.JumpButtonPressed()) return "jump";

                // Accelerate in the appropriate direction.
                if (player.LeftDirectionHeld())
                {
                    // From rest at 1/60 s, the velocity becomes -1200, and Max with -420 ×
                    // velocityScale clamps it to -420.
                    player.velocity.X -= Player.FAST_GROUND_ACCELERATION * deltaSeconds;
                    player.velocity.X = Math.Max(Player.MAX_VELOCITY * player.velocityScale, player.Velocity.X);
                    return "walk";           
                }

                if (player.RightDirectionHeld())
                {
                    player.velocity.X += Player.FAST_GROUND_ACCELERATION * deltaSeconds;
                    player.velocity.X = Math.Min(Player.MAX_VELOCITY * player.velocityScale, player.Velocity.X);
                    return "walk";
                }

                // Decelerate to a stop.
                if (player.velocity.X < 0)
                {
                    // At 60 fps each frame removes 60, so 420 reaches zero in 7 frames; the clamp
                    // then stops it at exactly zero.
                    player.velocity.X += Player.GROUND_DECELERATION * deltaSeconds;
                    player.velocity.X = Math.Min(0, player.Velocity.X); // Don't decelerate past 0.
                }
                else if (player.velocity.X > 0)
                {
                    player.velocity.X -= Player.GROUND_DECELERATION * deltaSeconds;
                    player.velocity.X = Math.Max(0, player.Velocity.X); // Don't decelerate past 0.
                }

                // Returns idle only when the speed is exactly zero, which the clamps above make
                // sure happens.
                if (player.velocity.X == 0) return "idle";

                return "walk";
            }
        }

        /// <summary>
        /// Airborne without an active jump: air control, a short jump grace time after walking off
        /// a ledge, and landing effects.
        /// </summary>
        public class FallState : PlayerState
        {
            /// <summary>
            /// For 0.1 s after walking off a ledge, a jump press still counts.
            /// </summary>
            const float GRACE_TIME = 0.1f;

            private float graceTime;

            public FallState(Player p) : base(p) { }

            public override void EnterState(string previous)
            {
                // Falling animation.
                player.animationPlayer.TransitionToAnimation("fall", 0.2f);

                // Setup grace time if we walked off a ledge.
                if (previous == "walk")
                {
                    graceTime = GRACE_TIME;
                }
                else
                {
                    graceTime = 0.0f;
                }
            }

            public override void ExitState()
            {
            }

            public override string Update(float deltaSeconds)
            {
                // The timer is reduced before the jump check, so a press on the frame it runs out
                // is refused.
                if (graceTime > 0.0f)
                {
                    graceTime -= deltaSeconds;
                }

                if (player.onGround)
                {
                    // Landing effects come only from this state. JumpState lands silently unless
                    // it has already switched here after starting to fall.
                    player.PlaySound(SoundEvent.Land);

                    // Dust spawns half the player's height below Position, at the feet if Position
                    // is the centre.
                    player.dustEffect.Trigger(player.Position + new Vector2(0.0f, player.Dimensions.Y / 2.0f));

                    // Keeping horizontal speed on landing goes straight into walk, so momentum
                    // carries over.
                    if (player.Velocity.X != 0.0f)
                        return "walk";
                    else
                        return "idle";
                }

                // JumpState.EnterState applies the jump velocity again, so a grace jump is a full
                // jump.
                if (graceTime > 0.0f && player.JumpButtonPressed())
                    return "jump";

                // Air control uses a smaller acceleration than on the ground: 54000 × 1/60 = 900
                // per frame, still clamped to 420 × velocityScale.
                if (player.LeftDirectionHeld())
                {
                    player.velocity.X -= Player.FAST_AIR_ACCELERATION * deltaSeconds;
                    player.velocity.X = Math.Max(Player.MAX_VELOCITY * player.velocityScale, player.Velocity.X);
                }
                else if (player.RightDirectionHeld())
                {
                    player.velocity.X += Player.FAST_AIR_ACCELERATION * deltaSeconds;
                    player.velocity.X = Math.Min(Player.MAX_VELOCITY * player.velocityScale, player.Velocity.X);
                }
                // Decelerate to a stop.
                else if (player.velocity.X < 0)
                {
                    player.velocity.X += Player.AIR_DECELERATION * deltaSeconds;
                    player.velocity.X = Math.Min(0, player.Velocity.X); // Don't decelerate past 0.
                }
                else if (player.velocity.X > 0)
                {
                    player.velocity.X -= Player.AIR_DECELERATION * deltaSeconds;
                    player.velocity.X = Math.Max(0, player.Velocity.X); // Don't decelerate past 0.
                }

                // Limit the fall speed.
                player.velocity.Y = Math.Min(Player.MAX_FALL_VELOCITY, player.Velocity.Y);

                return "fall";
            }
        }

        /// <summary>
        /// A variable-height jump: full upward speed on entry, cut short by JUMP_STOP_DECELERATION
        /// once the button is released.
        /// </summary>
        public class JumpState : PlayerState
        {
            /// <summary>
            /// True while the button has been held since the jump began; once it is cleared it
            /// stays false until the next EnterState.
            /// </summary>
            private bool rising;

            public JumpState(Player p) : base(p) { }

            public override void EnterState(string previous)
            {
                // Jump.
                player.velocity.Y = Player.JUMP_VELOCITY;

                // No longer on the ground.
                player.onGround = false;
                // Clearing the platform stops UpdateActor adding its motion on the next frame, so
                // the jump leaves the platform at once.
                player.platform = null;

                rising = true;

                // Jumping animation.
                player.animationPlayer.TransitionToAnimation("jump", 0.15f);
            }

            public override void ExitState()
            {
            }

            public override string Update(float deltaSeconds)
            {
                // Exit state.
                if (player.onGround)
                {
                    if (player.Velocity.X != 0)
                        return "walk";
                    else
                        return "idle";
                }

                // Once the player starts moving down, it hands over to FallState, which handles
                // the landing sound and dust.
                if (player.Velocity.Y > 0)
                {
                    return "fall";
                }

                // Accelerate in the appropriate direction.
                if (player.LeftDirectionHeld())
                {
                    player.velocity.X -= Player.FAST_AIR_ACCELERATION * deltaSeconds;
                    player.velocity.X = Math.Max(Player.MAX_VELOCITY * player.velocityScale, player.Velocity.X);
                }
                else if (player.RightDirectionHeld())
                {
                    player.velocity.X += Player.FAST_AIR_ACCELERATION * deltaSeconds;
                    player.velocity.X = Math.Min(Player.MAX_VELOCITY * player.velocityScale, player.Velocity.X);
                }
                // Decelerate to a stop.
                else if (player.velocity.X < 0)
                {
                    player.velocity.X += Player.AIR_DECELERATION * deltaSeconds;
                    player.velocity.X = Math.Min(0, player.Velocity.X); // Don't decelerate past 0.
                }
                else if (player.velocity.X > 0)
                {
                    player.velocity.X -= Player.AIR_DECELERATION * deltaSeconds;
                    player.velocity.X = Math.Max(0, player.Velocity.X); // Don't decelerate past 0.
                }

                // Jump faster if the player is holding the button, or drop early if he/she isn't.
                if (rising && !player.JumpButtonHeld())
                {
                    rising = false;
                }

                if (!rising)
                {
                    // At 60 fps this adds 120 per frame on top of gravity, so from -1080 the rise
                    // ends within 9 frames. The clamp keeps it from adding any downward speed.
                    player.velocity.Y += Player.JUMP_STOP_DECELERATION * deltaSeconds;
                    player.velocity.Y = Math.Min(player.velocity.Y, 0);       // Never go back up once the player lets go of the button.
                }

                return "jump";
            }
        }

        /// <summary>
        /// The death sequence: freezes the player, scatters the pieces, plays the dead animation,
        /// then fades and sets IsDead.
        /// </summary>
        public class DeadState : PlayerState
        {
            private const float FADE_TIME = 1.0f;
            private float fadeTime;

            public DeadState(Player p) : base(p) { }

            public override void EnterState(string previous)
            {
                fadeTime = 0.0f;

                // Only the height changes, to 5; the width is kept.
                player.dimensions = new Vector2(player.Dimensions.X, 5.0f);
                player.velocity = Vector2.Zero;
                player.isDying = true;
                // With gravity off and velocity zero, the player's box stays where death happened.
                player.ApplyGravity = false;

                // Pieces copy the current bone pose, so this runs before the dead animation
                // replaces it.
                player.Pieces.Enable();

                player.animationPlayer.StartAnimation("dead");
            }

            public override void ExitState()
            {
            }

            public override string Update(float deltaSeconds)
            {
                // The fade starts only after the dead animation has finished.
                if (player.animationCompleted)
                {
                    fadeTime += deltaSeconds;

                    if (fadeTime >= FADE_TIME)
                    {
                        // Clamping keeps fadeLerp from going below zero on later frames.
                        fadeTime = FADE_TIME;

                        // Game over!
                        player.IsDead = true;
                    }

                    // For example, 0.25 s into the fade gives 0.75, and 1.0 s gives a fully clear
                    // tint.
                    float fadeLerp = 1.0f - fadeTime / FADE_TIME;

                    player.tintColor = new Color(fadeLerp, fadeLerp, fadeLerp, fadeLerp);
                }

                return "dead";
            }
        }

        /// <summary>
        /// A separate actor that draws and moves 14 loose skeleton parts. Draw and UpdateActor do
        /// nothing until Enable is called.
        /// </summary>
        public class PlayerPieces : Actor
        {
            private Player player;

            private bool enabled;
            /// <summary>
            /// Part is a struct, but array elements are variables, so assignments such as
            /// parts[i].Position change the stored element in place.
            /// </summary>
            private Part[] parts = new Part[14];
            
            public PlayerPieces(Player player, ContentManager contentManager)
            {
                DrawSortOrder = 5000;

                this.player = player;

                this.dimensions = new Vector2(1.0f, 1.0f);

                // Indices 0 to 5 are the back limbs, 6 the body, 7 to 9 the front leg, 10 the head
                // and 11 to 13 the front arm; limb textures are reused for both sides.
                parts[0].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/hand");
                parts[1].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/lower_arm");
                parts[2].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/upper_arm");
                parts[3].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/foot");
                parts[4].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/lower_leg");
                parts[5].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/upper_leg");
                parts[6].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/body");
                parts[7].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/upper_leg");
                parts[8].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/lower_leg");
                parts[9].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/foot");

                if (HalloweenGlobals.PumpkinHeadMode)
                {
                    // The head follows the same pumpkin-head choice as the player's animations.
                    parts[10].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/jack_head");
                }
                else
                {
                    parts[10].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/head");
                }
                
                parts[11].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/upper_arm");
                parts[12].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/hand");
                parts[13].Texture = contentManager.Load<Texture2D>("Graphics/Animations/BluebonesPieces/lower_arm");

                // Enable finds each part's bone by these names with GetBoneTransformIndex.
                parts[0].Name = "back_hand";
                parts[1].Name = "back_lower_arm";
                parts[2].Name = "back_upper_arm";
                parts[3].Name = "back_foot";
                parts[4].Name = "back_lower_leg";
                parts[5].Name = "back_upper_leg";

                parts[6].Name = "body";

                parts[7].Name = "front_upper_leg";
                parts[8].Name = "front_lower_leg";
                parts[9].Name = "front_foot";
                parts[10].Name = "head";
                parts[11].Name = "front_upper_arm";
                parts[12].Name = "front_hand";
                parts[13].Name = "front_lower_arm";

            }

            /// <summary>
            /// Parts are drawn in their local bone space. The matrix scales by player.scale,
            /// mirrors X with a negative scale when facing Left, moves to the pieces' position and
            /// then applies the camera.
            /// </summary>
            public override void Draw(SpriteBatch spriteBatch, Matrix transform)
            {
                if (enabled)
                {
                    bool flipped = player.Direction == Direction.Left;

                    // A negative X scale reverses triangle winding, so culling is turned off or
                    // mirrored sprites would be culled.
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, null,
                        Matrix.CreateScale(player.scale.X * (flipped ? -1 : 1), player.scale.Y, 1.0f) * Matrix.CreateTranslation(position.X, position.Y, 0.0f) * transform);

                    // In deferred mode, with equal depth, draw order is submission order, so front
                    // parts at higher indices cover back parts.
                    for (int partNum = 0; partNum < 14; partNum++)
                    {
                        spriteBatch.Draw(parts[partNum].Texture, parts[partNum].Position, null,
                            Color.White, parts[partNum].Rotation,
                            new Vector2(parts[partNum].Texture.Width / 2, parts[partNum].Texture.Height / 2),
                            1.0f, SpriteEffects.None, 0.0f);
                    }

                    spriteBatch.End();
                }
            }

            public override void UpdateActor(float deltaSeconds)
            {
                if (enabled)
                {
                    // Simple per-frame integration: position moves by the old velocity, then
                    // gravity is added. The values are large because the draw matrix shrinks them
                    // by 0.05.
                    for (int partNum = 0; partNum < 14; partNum++)
                    {
                        parts[partNum].Position += parts[partNum].Velocity * deltaSeconds;
                        parts[partNum].Velocity += new Vector2(0.0f, 50000.0f * deltaSeconds);

                        parts[partNum].Rotation += parts[partNum].RotationSpeed * deltaSeconds;
                    }
                }
            }

            /// <summary>
            /// Starts the part simulation from the current animation pose at the player's sprite
            /// origin.
            /// </summary>
            public void Enable()
            {
                enabled = true;
                Vector2 offset = player.DrawOffset;
                // Example: DrawOffset (-10, -2.5) facing Left becomes (10, -2.5).
                if (player.Direction != Direction.Right)
                {
                    offset.X *= -1;
                }

                position = player.Position + offset;

                for (int pieceNum = 0; pieceNum < 14; pieceNum++)
                {
                    // Position and rotation are copied from the matching bone, so the break-apart
                    // starts exactly from the visible pose.
                    int transformIndex = player.animationPlayer.GetBoneTransformIndex(parts[pieceNum].Name);

                    parts[pieceNum].Rotation = player.animationPlayer.BoneTransformations[transformIndex].Rotation;
                    parts[pieceNum].Position = player.animationPlayer.BoneTransformations[transformIndex].Position;

                    // Both bounds have negative Y, which is upward in this Y-down space, so the
                    // parts burst upward with a random sideways spread.
                    parts[pieceNum].Velocity = NinjaGame.Instance.Random.NextVector2(new Vector2(-10000, -10000), new Vector2(10000, -20000));

                    // If NextFloat gives a value from 0 to 1, the spin is between -5 and 5 radians
                    // per second.
                    parts[pieceNum].RotationSpeed = 10.0f * (NinjaGame.Instance.Random.NextFloat() - 0.5f);
                }

                // The head alone is overridden to fly straight up with a fixed spin.
                parts[10].Velocity = new Vector2(0.0f, -20000.0f);
                parts[10].RotationSpeed = 5.0f;
            }

            /// <summary>
            /// State for one flying part; it is only changed through the parts array.
            /// </summary>
            private struct Part
            {
                public Texture2D Texture
                {
                    get;
                    set;
                }

                public float Rotation
                {
                    get;
                    set;
                }

                public Vector2 Position
                {
                    get;
                    set;
                }

                public Vector2 Velocity
                {
                    get;
                    set;
                }

                public float RotationSpeed
                {
                    get;
                    set;
                }

                public string Name
                {
                    get;
                    set;
                }
            }
        }

        /// <summary>
        /// Events that PlaySound can receive; Switch, Coin and Door have no case there and play
        /// nothing.
        /// </summary>
        private enum SoundEvent
        {
            Switch,
            Spikes,
            Bat,
            Spider,
            Fire,
            Fall,
            Pumpkin,
            Footstep,
            Coin,
            Door,
            Land
        }
    }
}
