// Stand-in for CocosSharp's CCAnimation: the frames that CCAnimate shows in turn, one per DelayPerUnit.

using System.Collections.Generic;

namespace CocosSharp
{
    public class CCAnimation
    {
        public CCAnimation()
        {
            Frames = new List<CCSpriteFrame>();
        }

        public float DelayPerUnit { get; set; }

        internal List<CCSpriteFrame> Frames { get; }

        internal float Duration => Frames.Count * DelayPerUnit;

        public void AddSpriteFrame(CCSpriteFrame frame)
        {
            Frames.Add(frame);
        }
    }
}
