/*
 * Holds one animation frame as plain public data: texture name, frame length, edges of the drawn
 * area, offset, flip flags and hand position.
 */
using System.Xml.Serialization;

namespace Fenvivel.ContentLoading.Animations
{
    public class AnimationFrameSave
    {
        public string TextureName;
        public float FrameLength;
        public float LeftCoordinate;
        public float TopCoordinate;
        /// <summary>
        /// Right and Bottom default to 1, while Left and Top default to 0.
        /// </summary>
        public float RightCoordinate = 1;
        public float BottomCoordinate = 1;
        public float RelativeX;
        public float RelativeY;
        public bool FlipHorizontal { get; set; }
        public bool FlipVertical { get; set; }

        #region for characters
        public int HandPositionX;
        public int HandPositionY;
        #endregion
    }
}
