using System;
using CocosSharp;

namespace Fenvivel.ContentRuntime.Animations
{
    /// <summary>
    /// One frame of an animation: a pixel rectangle inside the sprite sheet texture, shown for
    /// Duration.
    /// </summary>
    [Serializable]
    public class AnimationFrame
    {
        // The rectangle is kept as plain numbers so the frame serializes on its own.
        float sourceX;
        float sourceY;
        float sourceWidth;
        float sourceHeight;

        public AnimationFrame(float x, float y, float width, float height)
        {
            this.sourceX = x;
            this.sourceY = y;
            this.sourceWidth = width;
            this.sourceHeight = height;
        }

        public CCRect SourceRectangle
        {
            get { return new CCRect(this.sourceX, this.sourceY, this.sourceWidth, this.sourceHeight); }
        }

        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Position of the frame in its animation, from 0.
        /// </summary>
        public int FrameNumber { get; set; }

        public bool FlipHorizontal { get; set; }

        /// <summary>
        /// Where a held item goes, in pixels from the frame's top-left corner.
        /// </summary>
        public int HandPositionX { get; set; }
        public int HandPositionY { get; set; }
    }
}
