// Stands in for CocosSharp's CCTouch, CCEvent, CCEventListener and CCEventListenerTouchAllAtOnce
// (and, internally, the one-by-one listener CCMenu uses). CCGameView turns the host's touches into
// CCTouch objects and hands them to the listeners of the running scene's nodes, topmost first.
using System;
using System.Collections.Generic;

namespace CocosSharp
{
    /// <summary>
    /// One finger. Screen locations are device pixels (y down); Location and Delta are in the world
    /// of the layer of the listener that receives the touch, seen through that layer's camera as it
    /// is when they are read (a handler that moves the camera first reads the new world point).
    /// </summary>
    public class CCTouch
    {
        readonly Func<CCPoint, CCPoint> screenToWorld;

        internal CCTouch(CCPoint locationOnScreen, CCPoint previousLocationOnScreen, Func<CCPoint, CCPoint> screenToWorld)
        {
            LocationOnScreen = locationOnScreen;
            PreviousLocationOnScreen = previousLocationOnScreen;
            this.screenToWorld = screenToWorld;
        }

        public CCPoint Location
        {
            get { return screenToWorld(LocationOnScreen); }
        }

        public CCPoint LocationOnScreen { get; }

        public CCPoint PreviousLocationOnScreen { get; }

        /// <summary>How far the touch moved since the last event, in the layer's world.</summary>
        public CCPoint Delta
        {
            get { return Location - screenToWorld(PreviousLocationOnScreen); }
        }
    }

    public class CCEvent
    {
        internal CCEvent()
        {
        }
    }

    public class CCEventListener
    {
        internal CCEventListener()
        {
        }

        /// <summary>The node the listener is added to, or null when removed.</summary>
        internal CCNode Node { get; set; }
    }

    public class CCEventListenerTouchAllAtOnce : CCEventListener
    {
        public CCEventListenerTouchAllAtOnce()
        {
        }

        public Action<List<CCTouch>, CCEvent> OnTouchesBegan { get; set; }

        public Action<List<CCTouch>, CCEvent> OnTouchesMoved { get; set; }

        public Action<List<CCTouch>, CCEvent> OnTouchesEnded { get; set; }
    }

    /// <summary>
    /// A listener that claims a touch when OnTouchBegan returns true, then alone gets its moves and
    /// end; a swallowing one keeps the claimed touch from the all-at-once listeners. Listeners of
    /// this kind are served before all-at-once listeners.
    /// </summary>
    internal class CCEventListenerTouchOneByOne : CCEventListener
    {
        internal Func<CCTouch, CCEvent, bool> OnTouchBegan;
        internal Action<CCTouch, CCEvent> OnTouchMoved;
        internal Action<CCTouch, CCEvent> OnTouchEnded;
        internal bool IsSwallowTouches;
        internal bool Claimed;
    }
}
