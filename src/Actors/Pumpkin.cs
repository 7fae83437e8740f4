/*
 * Shows a scaled pumpkin animation that can ride a moving platform named by its Attach property.
 * Each update searches the level's actors by name until the platform is found, updates that
 * platform, and adds the platform's MoveThisFrame to the pumpkin's position. Enabled only hides
 * drawing; updates still run.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Demina;
using TiledLib;

namespace HalloweenGame.Actors
{
    public class Pumpkin : Actor
    {
        GameLevel gameLevel;
        string attachName;
        MovingPlatform attachedPlatform;

        public bool Enabled { get; set; }

        public Pumpkin(Vector2 position, PropertyCollection properties, GameLevel gameLevel, ContentManager contentManager)
        {
            Enabled = true;
            DrawSortOrder = 1000;
            this.position = position;
            this.gameLevel = gameLevel;
            float scaling = 0.1f;
            scale = new Vector2(scaling);
            // The animation's source size scaled by 0.1, giving 71 by 81.
            dimensions = new Vector2(710, 810) * scaling;
            animationPlayer.AddAnimation("pumpkin", contentManager.Load<Animation>("Graphics/Animations/Pumpkin/pumpkin"));
            animationPlayer.StartAnimation("pumpkin");
            if (properties["Attach"] != null)
            {
                attachName = properties["Attach"].RawValue;
            }
        }

        public override void UpdateActor(float deltaSeconds)
        {
            // If the named actor isn't a MovingPlatform, the cast yields null and the search runs
            // again on every update.
            if (!String.IsNullOrEmpty(attachName) && attachedPlatform == null)
            {
                foreach (var actor in gameLevel.Actors)
                {
                    if (actor.Name == attachName)
                    {
                        attachedPlatform = actor as MovingPlatform;
                        break;
                    }
                }
            }
            if (attachedPlatform != null)
            {
                // The platform is updated here before its displacement is read, so the pumpkin
                // shifts by the same amount in the same frame.
                attachedPlatform.Update(deltaSeconds);
                position += attachedPlatform.MoveThisFrame;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Matrix transform)
        {
            if (!Enabled)
            {
                return;
            }
            base.Draw(spriteBatch, transform);
        }
    }
}
