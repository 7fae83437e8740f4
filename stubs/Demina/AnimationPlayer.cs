// Replacement for Demina's AnimationPlayer: plays the keyframe animations of Animation.cs, blends from one
// to the next, raises their keyframe triggers and draws their bones. Only the members the game calls.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Demina
{
    public delegate void KeyframeTriggerEventHandler(object sender, KeyframeTriggerEventArgs e);

    public class KeyframeTriggerEventArgs : EventArgs
    {
        public string TriggerString { get; private set; }

        public KeyframeTriggerEventArgs(string triggerString)
        {
            TriggerString = triggerString;
        }
    }

    public class AnimationPlayer
    {
        readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        Animation animation;
        float time;

        // The pose blended from, by bone of the current animation, while a transition lasts
        BoneTransformation[] blendFrom;
        float blendTime;
        float blendDuration;

        public event KeyframeTriggerEventHandler KeyframeTriggerEvent;

        public string CurrentAnimation { get; private set; }

        /// <summary>
        /// The current pose, by bone of the current animation
        /// </summary>
        public BoneTransformation[] BoneTransformations { get; private set; }

        public void AddAnimation(string name, Animation animation)
        {
            animations[name] = animation;
        }

        public void StartAnimation(string name)
        {
            TransitionToAnimation(name, 0);
        }

        /// <summary>
        /// Starts the named animation, blending from the current pose over the given time
        /// </summary>
        public void TransitionToAnimation(string name, float seconds)
        {
            Animation next;
            if (!animations.TryGetValue(name, out next))
                return; // the Player enters its first state before it adds its animations
            blendFrom = new BoneTransformation[next.BoneNames.Length];
            for (int i = 0; i < blendFrom.Length; i++)
            {
                int bone = animation == null ? -1 : Array.IndexOf(animation.BoneNames, next.BoneNames[i]);
                blendFrom[i] = bone < 0 ? next.Keyframes[0].Bones[i] : BoneTransformations[bone];
            }
            animation = next;
            CurrentAnimation = name;
            time = 0;
            blendTime = 0;
            blendDuration = seconds;
            BoneTransformations = new BoneTransformation[next.BoneNames.Length];
            UpdatePose();
        }

        /// <summary>
        /// Advances the animation; true once an animation that does not loop has reached its end
        /// </summary>
        public bool Update(float seconds)
        {
            if (animation == null)
                return false;
            float previous = time;
            time += seconds;
            blendTime += seconds;
            if (!animation.Loop)
                time = Math.Min(time, animation.Length);
            foreach (var keyframe in animation.Keyframes)
            {
                float at = keyframe.Time;
                while (animation.Loop && animation.Length > 0 && at <= previous)
                    at += animation.Length;
                if (keyframe.TriggerString != null && at > previous && at <= time && KeyframeTriggerEvent != null)
                    KeyframeTriggerEvent(this, new KeyframeTriggerEventArgs(keyframe.TriggerString));
            }
            if (animation.Loop && animation.Length > 0)
                time %= animation.Length;
            UpdatePose();
            return !animation.Loop && time >= animation.Length;
        }

        void UpdatePose()
        {
            animation.GetPose(time, BoneTransformations);
            if (blendTime < blendDuration)
            {
                for (int i = 0; i < BoneTransformations.Length; i++)
                    BoneTransformations[i] = BoneTransformation.Lerp(blendFrom[i], BoneTransformations[i], blendTime / blendDuration);
            }
        }

        public int GetBoneTransformIndex(string boneName)
        {
            return animation == null ? -1 : Array.IndexOf(animation.BoneNames, boneName);
        }

        /// <summary>
        /// Draws the current pose at the position, in a batch of its own under the transform
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position, bool flipHorizontally, bool flipVertically,
            float rotation, Color tint, Vector2 scale, Matrix transform)
        {
            if (animation == null)
                return;
            Matrix world = Matrix.CreateScale(scale.X * (flipHorizontally ? -1 : 1), scale.Y * (flipVertically ? -1 : 1), 1.0f) *
                Matrix.CreateRotationZ(rotation) * Matrix.CreateTranslation(position.X, position.Y, 0.0f) * transform;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, RasterizerState.CullNone, null, world);
            for (int i = 0; i < BoneTransformations.Length; i++)
            {
                Texture2D texture = animation.Textures[i];
                if (texture != null)
                    spriteBatch.Draw(texture, BoneTransformations[i].Position, null, tint, BoneTransformations[i].Rotation,
                        new Vector2(texture.Width / 2, texture.Height / 2), BoneTransformations[i].Scale, SpriteEffects.None, 0.0f);
            }
            spriteBatch.End();
        }
    }
}
