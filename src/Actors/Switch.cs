/*
 * Implements a toggle switch configured from map properties. Interacting flips it, changes the
 * on/off animation and notifies up to four named switchable actors. UpdateActor resolves the
 * target and attach names by scanning the level's actors rather than doing this in the
 * constructor. An optional ResetOn or ResetOff time makes the switch flip itself back after that
 * long, and an attached moving platform carries the switch with it.
 */
using System;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;

namespace HalloweenGame.Actors
{
    public class Switch : Actor, ISwitch, IInteractable
    {
        public bool On { get; set; }

        private string targetName;
        private string target2Name;
        private string target3Name;
        private string target4Name;

        private ISwitchable target;
        private ISwitchable target2;
        private ISwitchable target3;
        private ISwitchable target4;

        /// <summary>
        /// resetLength is the delay in seconds before an automatic flip. resetOn returns the switch
        /// to on after it is turned off, and resetOff does the reverse; the constructor rejects
        /// setting both.
        /// </summary>
        private float resetLength;
        private float resetTimer;
        private bool resetOn;
        private bool resetOff;

        private string attachName;
        private MovingPlatform attachedPlatform;

        private GameLevel gameLevel;

        public Switch(Vector2 position, PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
        {
            this.DrawSortOrder = 2500f;

            this.gameLevel = gameLevel;
            this.position = position;
            float localScale = .75f;
            this.scale = new Vector2(localScale);
            // Size and draw offset use the same 0.75 scale as the sprite, so the box is 97.5 by
            // 79.5.
            dimensions = new Vector2(130.0f, 106.0f) * localScale;
            this.DrawOffset = new Vector2(0.0f, -18.0f) * localScale;

            // Target is required
            if (properties["Target"] == null)
                throw new Exception("Target must be specified for switch");

            // The switch starts on only if the property is present
            if (properties["On"] != null)
                this.On = true;

            // Grab reset time if we have one, this defaults to false
            if (properties["ResetOn"] != null && properties["ResetOff"] != null)
                throw new Exception("Can't enable both ResetOn and ResetOff at once.");
            if (properties["ResetOn"] != null)
            {
                resetOn = true;
                resetLength = (float)properties["ResetOn"];
            }
            if (properties["ResetOff"] != null)
            {
                resetOff = true;
                resetLength = (float)properties["ResetOff"];
            }

            targetName = properties["Target"].RawValue;

            if (properties["Target2"] != null)
                target2Name = properties["Target2"].RawValue;
            if (properties["Target3"] != null)
                target3Name = properties["Target3"].RawValue;
            if (properties["Target4"] != null)
                target4Name = properties["Target4"].RawValue;

            if (properties["Attach"] != null)
                attachName = properties["Attach"].RawValue;

            animationPlayer.AddAnimation("on", contentManager.Load<Animation>("Graphics/Animations/Switch/on"));
            animationPlayer.AddAnimation("off", contentManager.Load<Animation>("Graphics/Animations/Switch/off"));
            animationPlayer.StartAnimation(this.On ? "on" : "off");
        }

        public override void Cleanup()
        {

        }

        public override void UpdateActor(float deltaSeconds)
        {
            // The scan repeats each frame only while the main target is unresolved, and the extra
            // targets are matched in the same pass. An actor whose name matches but is not
            // ISwitchable is ignored.
            if (target == null)
            {
                foreach (Actor actor in gameLevel.Actors)
                {
                    if (actor.Name == targetName)
                        if (actor is ISwitchable)
                            target = actor as ISwitchable;

                    if (!String.IsNullOrEmpty(target2Name) && actor.Name == target2Name)
                        if (actor is ISwitchable)
                            target2 = actor as ISwitchable;
                    if (!String.IsNullOrEmpty(target3Name) && actor.Name == target3Name)
                        if (actor is ISwitchable)
                            target3 = actor as ISwitchable;
                    if (!String.IsNullOrEmpty(target4Name) && actor.Name == target4Name)
                        if (actor is ISwitchable)
                            target4 = actor as ISwitchable;
                }
            }

            if (!String.IsNullOrEmpty(attachName) && attachedPlatform == null)
            {
                foreach (Actor actor in gameLevel.Actors)
                {
                    if (actor.Name == attachName)
                    {
                        // The first actor with the attach name is taken. If it is not a
                        // MovingPlatform, the cast gives null and the search runs again next
                        // frame.
                        attachedPlatform = actor as MovingPlatform;
                        break;
                    }
                }
            }

            if (attachedPlatform != null)
            {
                // The platform is updated first so that MoveThisFrame holds this frame's movement;
                // the platform's own per-frame guard stops a second update later in the frame.
                attachedPlatform.Update(deltaSeconds);
                position += attachedPlatform.MoveThisFrame;
            }

            // If we're updating this frame and the reset button already got hit by something else, reset the timer
            if ((resetOn && this.On) || (resetOff && !this.On))
                resetTimer = 0;

            // Just before this, a pending timer is cleared if the switch is already back in its
            // rest position. For example, with ResetOn 3, turning the switch off sets the timer to
            // 3; three seconds later it reaches zero while still off, and HandleSwitching turns it
            // on and notifies the targets.
            if (resetTimer > 0.0f)
            {
                resetTimer -= deltaSeconds;

                // Automatically switch over again if we've hit the trigger.
                if (resetTimer <= 0.0f && ((resetOn && !this.On) || (resetOff && this.On)))
                    HandleSwitching();
            }


        }

        public void Interact()
        {
            HandleSwitching();
        }

        private void HandleSwitching()
        {
            // Every flip, manual or automatic, blends to the new animation over half a second and
            // fires the event on each resolved target in turn.
            this.On = !this.On;
            animationPlayer.TransitionToAnimation(On ? "on" : "off", 0.5f);

            // The timer starts only when a flip leaves the rest position.
            if ((resetOn && !this.On) || (resetOff && this.On))
                resetTimer = resetLength;

            if (target != null)
                target.FireSwitchEvent(this);

            if (target2 != null)
                target2.FireSwitchEvent(this);

            if (target3 != null)
                target3.FireSwitchEvent(this);

            if (target4 != null)
                target4.FireSwitchEvent(this);
        }
    }
}
