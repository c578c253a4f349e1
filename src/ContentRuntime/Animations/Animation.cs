using System;
using System.Collections.Generic;
using CocosSharp;
using Fenvivel.ContentLoading.Animations;

namespace Fenvivel.ContentRuntime.Animations
{
    /// <summary>
    /// A named chain of frames played one after another. Built from an AnimationChainSave read
    /// from an .achx file.
    /// </summary>
    [Serializable]
    public class Animation
    {
        public string Name { get; set; }

        public List<AnimationFrame> Frames { get; set; }

        /// <summary>
        /// The frame last returned by GetAnimationFrameAtTime, or null before the first call.
        /// </summary>
        public AnimationFrame CurrentFrame { get; private set; }

        /// <summary>
        /// Sum of the frame durations. Example: three frames of 0.1s last 0.3s.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                var total = TimeSpan.Zero;
                foreach (var frame in this.Frames)
                    total += frame.Duration;
                return total;
            }
        }

        /// <summary>
        /// The frame showing at the given time into the animation. Example: with frames of 0.1s,
        /// 0.25s falls in the third frame. Times past the end give the last frame.
        /// </summary>
        public AnimationFrame GetAnimationFrameAtTime(TimeSpan time)
        {
            var frameEnd = TimeSpan.Zero;
            AnimationFrame result = null;
            foreach (var frame in this.Frames)
            {
                result = frame;
                frameEnd += frame.Duration;
                if (time < frameEnd)
                    break;
            }

            this.CurrentFrame = result;
            return result;
        }

        public CCRect GetRectangleAtTime(AnimationFrame frame)
        {
            return frame.SourceRectangle;
        }

        public bool GetIfFlippedHorizontallyAtTime(AnimationFrame frame)
        {
            return frame.FlipHorizontal;
        }

        /// <summary>
        /// The coordinates of the saved frames are pixels in the sprite sheet: Left/Top is the
        /// top-left corner and Right/Bottom the bottom-right corner.
        /// </summary>
        public static Animation FromAnimationSave(AnimationChainSave save)
        {
            var animation = new Animation();
            animation.Name = save.Name;
            animation.Frames = new List<AnimationFrame>();
            for (int i = 0; i < save.Frames.Count; i++)
            {
                var frameSave = save.Frames[i];
                var frame = new AnimationFrame(frameSave.LeftCoordinate, frameSave.TopCoordinate,
                    frameSave.RightCoordinate - frameSave.LeftCoordinate, frameSave.BottomCoordinate - frameSave.TopCoordinate);
                frame.Duration = TimeSpan.FromSeconds(frameSave.FrameLength);
                frame.FrameNumber = i;
                frame.FlipHorizontal = frameSave.FlipHorizontal;
                frame.HandPositionX = frameSave.HandPositionX;
                frame.HandPositionY = frameSave.HandPositionY;
                animation.Frames.Add(frame);
            }

            return animation;
        }
    }
}
