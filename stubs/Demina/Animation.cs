// Replacement for Demina: a small keyframe animation player. An animation is this replacement's own
// plain XML (Content/<asset>.xml):
//   <Animation FrameRate="24" Loop="true">
//     <Bone Name="body" Texture="Graphics/Animations/BluebonesPieces/body" />
//     <Keyframe Frame="0" Trigger="footstep">
//       <Bone Name="body" X="0" Y="-40" Rotation="0" ScaleX="1" ScaleY="1" />
//     </Keyframe>
//   </Animation>
// Bones draw in the order they are listed, each texture centred on its position; a bone that a keyframe
// leaves out stands at the origin there, unrotated and unscaled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Demina
{
    public struct BoneTransformation
    {
        public Vector2 Position;
        public float Rotation;
        public Vector2 Scale;

        public static BoneTransformation Lerp(BoneTransformation from, BoneTransformation to, float amount)
        {
            return new BoneTransformation
            {
                Position = Vector2.Lerp(from.Position, to.Position, amount),
                Rotation = MathHelper.Lerp(from.Rotation, to.Rotation, amount),
                Scale = Vector2.Lerp(from.Scale, to.Scale, amount)
            };
        }
    }

    public class Animation
    {
        internal class Keyframe
        {
            public float Time;
            public string TriggerString;
            public BoneTransformation[] Bones;
        }

        internal bool Loop { get; private set; }
        internal string[] BoneNames { get; private set; }
        internal Texture2D[] Textures { get; private set; }
        internal List<Keyframe> Keyframes { get; private set; }
        /// <summary>
        /// The time of the last keyframe, in seconds
        /// </summary>
        internal float Length { get { return Keyframes[Keyframes.Count - 1].Time; } }

        internal Animation(Stream stream, ContentManager content)
        {
            XElement root = XDocument.Load(stream).Root;
            float frameRate = Float(root, "FrameRate", 30);
            Loop = (string)root.Attribute("Loop") == "true";
            var bones = root.Elements("Bone").ToList();
            BoneNames = bones.Select(b => (string)b.Attribute("Name")).ToArray();
            Textures = bones.Select(b => (string)b.Attribute("Texture") == null ? null : content.Load<Texture2D>((string)b.Attribute("Texture"))).ToArray();
            Keyframes = new List<Keyframe>();
            foreach (XElement element in root.Elements("Keyframe"))
            {
                var keyframe = new Keyframe
                {
                    Time = Float(element, "Frame", 0) / frameRate,
                    TriggerString = (string)element.Attribute("Trigger"),
                    Bones = new BoneTransformation[BoneNames.Length]
                };
                for (int i = 0; i < BoneNames.Length; i++)
                {
                    XElement bone = element.Elements("Bone").FirstOrDefault(b => (string)b.Attribute("Name") == BoneNames[i]) ?? new XElement("Bone");
                    keyframe.Bones[i] = new BoneTransformation
                    {
                        Position = new Vector2(Float(bone, "X", 0), Float(bone, "Y", 0)),
                        Rotation = Float(bone, "Rotation", 0),
                        Scale = new Vector2(Float(bone, "ScaleX", 1), Float(bone, "ScaleY", 1))
                    };
                }
                Keyframes.Add(keyframe);
            }
            Keyframes.Sort((a, b) => a.Time.CompareTo(b.Time));
        }

        /// <summary>
        /// Writes the pose at the given time, interpolating between the keyframes around it
        /// </summary>
        internal void GetPose(float time, BoneTransformation[] pose)
        {
            int next = Keyframes.FindIndex(k => k.Time > time);
            if (next < 0)
                next = Keyframes.Count - 1; // at the end the last keyframe holds
            Keyframe after = Keyframes[next];
            Keyframe before = Keyframes[Math.Max(next - 1, 0)];
            float amount = after.Time > before.Time ? (time - before.Time) / (after.Time - before.Time) : 0;
            for (int i = 0; i < pose.Length; i++)
                pose[i] = BoneTransformation.Lerp(before.Bones[i], after.Bones[i], MathHelper.Clamp(amount, 0, 1));
        }

        static float Float(XElement element, string attribute, float defaultValue)
        {
            var value = (string)element.Attribute(attribute);
            return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
