/*
 * VisualNode holds a sprite and a scene node, along with movement and rotation values whose
 * setters are internal. Disposing hands the sprite and node to MC.Curr.World through PutSprite and
 * PutCCNode, once.
 */
using CocosSharp;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities
{
    public class VisualNode : IDisposable
    {
        #region Properties


        [NonSerialized]
        public CCSprite Sprite;


        [NonSerialized]
        public CCNode Node;


        public float PositionY { internal set; get; }
        

        public float MaxPositionY { internal set; get; }


        public float MoveYSpeed { internal set; get; }


        public int MoveYDir { internal set; get; }


        public float Rotation { internal set; get; }


        public float RotationSpeed { internal set; get; }


        public int RotationDir;


        public float MaxRotation { internal set; get; }

        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops, so the sprite and node are not handed
            // over twice; Dispose(false) only sets the flag.
            if (!disposedValue)
            {
                if (disposing)
                {
               
                    // Each is checked for null, and the fields are not cleared afterwards.
                    if( Sprite != null )
                        MC.Curr.World.PutSprite(Sprite);

                    if (Node != null)
                        MC.Curr.World.PutCCNode(Node);
                }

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
