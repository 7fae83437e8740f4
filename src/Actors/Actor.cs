/*
 * Provides the shared base for game objects: position, velocity, size, facing, an animation player
 * and a set of state objects keyed by name. Each frame a caller should run BeginUpdate and then
 * Update, which advances the animation, runs the subclass hook UpdateActor, lets the current state
 * pick the next one, and then derives facing from horizontal velocity. Draw renders the current
 * animation mirrored by facing. TestBoundingBoxCollision compares two actors' centred boxes and
 * returns a vector that pushes them apart.
 */
using System;
using System.Collections.Generic;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace HalloweenGame.Actors
{
    public abstract class Actor
    {
        /// <summary>
        /// A state's Update returns the name of the state to run next; returning its own name keeps
        /// it active without another EnterState.
        /// </summary>
        public abstract class ActorState
        {
            public virtual void EnterState(string previous) { }
            public abstract string Update(float deltaSeconds);
            public virtual void ExitState() { }
        }

        /// <summary>
        /// BeginUpdate clears this and Update sets it, so an actor updated early in a frame by
        /// another actor is not advanced twice. Switch does this with its attached platform.
        /// </summary>
        protected bool updatedThisFrame;

        protected Vector2 position;
        protected Vector2 velocity;
        protected Vector2 scale = new Vector2(1.0f, 1.0f);

        protected Vector2 dimensions;
        protected float rotation;
        private Direction direction = Direction.Right;
        protected Color tintColor = Color.White;
        protected bool animationCompleted;
        protected bool flipVertically;

        // Animations and Effects
        protected AnimationPlayer animationPlayer = new AnimationPlayer();

        // Active state
        protected string currentState;
        /// <summary>
        /// SetState and UpdateState index this directly, so a name that was never added makes them
        /// throw KeyNotFoundException.
        /// </summary>
        Dictionary<string, ActorState> actorStates = new Dictionary<string, ActorState>();

        // Accessors
        public Vector2 Position { get { return position; } }
        public Vector2 Velocity { get { return velocity; } }
        public Vector2 Scale { get { return scale; } }
        public Vector2 Dimensions { get { return dimensions; } }

        public float Rotation { get { return rotation; } }

        public Vector2 DrawOffset { get; protected set; }

        public Direction Direction { get { return direction; } set { direction = value; } }

        public string Name { get; set; }
        public bool DrawDimensionsBox { get; set; }

        public float DrawSortOrder { get; set; }

        public bool AutoDropped { get; set; }

        public void Move(Vector2 position)
        {
            this.position = position;
        }

        public void BeginUpdate()
        {
            updatedThisFrame = false;
        }

        public void Update(float deltaSeconds)
        {

            if (updatedThisFrame)
            {
                // If this actor has already been updated, don't do it twice
                return;
            }
            updatedThisFrame = true;

            // The animation runs first, so animationCompleted is current for this frame when
            // UpdateActor and the state read it.
            animationCompleted = animationPlayer.Update(deltaSeconds);
            UpdateActor(deltaSeconds);
            UpdateState(deltaSeconds);
            // Facing follows the sign of velocity.X once the states have set it; at zero velocity
            // the previous direction is kept.
            if (velocity.X < 0.0f)
                direction = Direction.Left;
            else if (velocity.X > 0.0f)
                direction = Direction.Right;
        }

        public virtual void UpdateActor(float deltaSeconds)
        {
        }

        public virtual void Cleanup()
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch, Matrix transform)
        {
            if (!String.IsNullOrEmpty(this.animationPlayer.CurrentAnimation))
            {
                Vector2 drawOffset = this.DrawOffset;
                // The offset is mirrored with the sprite: (10, -5) becomes (-10, -5) when facing
                // left, and (-10, 5) if the sprite is also flipped vertically.
                if (this.Direction != Direction.Right)
                    drawOffset.X *= -1.0f;
                if (flipVertically)
                    drawOffset.Y *= -1.0f;
                animationPlayer.Draw(spriteBatch, position + drawOffset, this.Direction != Direction.Right, flipVertically, Rotation, tintColor, scale, transform);
            }

            if (DrawDimensionsBox)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transform);
                // The box is the white texture scaled by Dimensions around a half-unit origin,
                // which centres it on Position for a one-pixel texture. It is drawn in red at
                // alpha 64.
                spriteBatch.Draw(NinjaGame.Instance.WhiteTexture, this.Position, null,
                    new Color(Color.Red, (byte)64), 0, new Vector2(0.5f, 0.5f), this.Dimensions,
                    SpriteEffects.None, 1.0f);
                spriteBatch.End();
            }
        }

        public static bool TestBoundingBoxCollision(Actor actor1, Actor actor2, out Vector2 pushVector)
        {

            float y = actor1.Position.Y - actor2.Position.Y;
            float x = actor1.Position.X - actor2.Position.X;
            // Positions are box centres, so overlap is the sum of the half-sizes minus the centre
            // distance. For example, actor1 at (0,0) and actor2 at (8,3), both 10 by 10, give x =
            // -8, y = -3, penetrationX = 2 and penetrationY = 7; edges that only touch do not
            // collide.
            float penetrationY = (actor1.Dimensions.Y / 2) + (actor2.Dimensions.Y / 2) - Math.Abs(y);
            float penetrationX = (actor1.Dimensions.X / 2) + (actor2.Dimensions.X / 2) - Math.Abs(x);

            if (penetrationX <= 0.0f || penetrationY <= 0.0f)
            {
                pushVector = Vector2.Zero;
                return false;
            }

            // Determine which axis is the least penetrating
            // A zero sign defaults to positive so the push always has a direction
            float xSign = Math.Sign(x);
            if (xSign == 0.0f)
                xSign = 1.0f;

            float ySign = Math.Sign(y);
            if (ySign == 0.0f)
                ySign = 1.0f;

            // The push runs along the shallower axis, and Y wins ties. In the example X is
            // shallower, so pushVector is (-2, 0), which moves actor1 away from actor2.
            if (penetrationY <= penetrationX)
            {
                pushVector = Vector2.UnitY * ySign * penetrationY;
            }
            else
            {
                pushVector = Vector2.UnitX * xSign * penetrationX;
            }

            return true;
        }

        protected void UpdateState(float deltaSeconds)
        {
            if (!String.IsNullOrEmpty(currentState))
            {
                // Update the value for the next state
                string nextState = actorStates[currentState].Update(deltaSeconds);
                
                SetState(nextState);
            }
        }

        public void SetState(string next)
        {
            SetState(next, false);
        }

        protected void SetState(string next, bool allowRestart)
        {
            // Without allowRestart, asking for the active state does nothing. Otherwise the old
            // state exits before the new one enters, and the new state receives the old name,
            // which is null for the first state set.
            if (!allowRestart && String.Equals(currentState, next))
            {
                return;
            }
            else
            {
                if (!String.IsNullOrEmpty(currentState))
                {
                    actorStates[currentState].ExitState();
                }
                actorStates[next].EnterState(currentState);
                currentState = next;
            }
        }

        public void AddState(string name, ActorState state)
        {
            actorStates.Add(name, state);
        }
    }
}
