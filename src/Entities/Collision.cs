using System;
using CocosSharp;

namespace Fenvivel.Entities
{
    /// <summary>
    /// Axis-aligned rectangle anchored at its bottom-left corner, in CocosSharp's y-up space.
    /// </summary>
    [Serializable]
    public class Collision : IDisposable
    {
        /// <summary>
        /// The directions where we allow collision
        /// </summary>
        public Directions Directions;


        public int locX, locY;


        /// <summary>
        /// X position of the rectangle
        /// </summary>
        public float Left;

        /// <summary>
        /// Y position of the rectangle
        /// </summary>
        public float Bottom;

        /// <summary>
        /// Width of the rectangle
        /// </summary>
        public float Width;

        /// <summary>
        /// Height of the rectangle
        /// </summary>
        public float Height;

        /// <summary>
        /// Gets the Center X (Left + Width / 2)
        /// </summary>
        public float CenterX
        {
            get
            {
                // For example, Left 10 and Width 32 give a center x of 26.
                return Left + (Width / 2);
            }
        }

        /// <summary>
        /// Gets the Center Y (Bottom + Height / 2)
        /// </summary>
        public float CenterY
        {
            get
            {
                return Bottom + (Height / 2);
            }
        }

        /// <summary>
        /// Edges are inclusive, so a point exactly on the right or top border counts as inside. For
        /// example, with Left 0 and Width 32, x = 32 hits.
        /// </summary>
        public bool ContainsPoint(float x, float y)
        {
            if (x >= this.Left && y >= this.Bottom && x <= this.Left + this.Width && y <= this.Bottom + this.Height)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Convert the collision rectangle to a CocosSharp rectangle
        /// </summary>
        /// <returns></returns>
        public CCRect ToRect()
        {
            // CCRect takes origin, then size, matching the bottom-left layout of these fields.
            return new CCRect(this.Left, this.Bottom, this.Width, this.Height);  
     
        }


        /// <summary>
        /// -1 means no map slot has been assigned.
        /// </summary>
        public int mapIndex = -1;


        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Nothing is released here. The flag only makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        #endregion
        #region IDisposable Support
       
       
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
