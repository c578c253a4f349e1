// Stands in for CocosSharp's CCMenu, CCMenuItem and CCMenuItemLabel. A menu sits at the centre of
// the design area, its items placed relative to it; a touch that begins on a visible item of a
// visible menu (whose parents are visible too) activates the item under the touch when it ends, and
// is kept from the other listeners meanwhile.
using System;

namespace CocosSharp
{
    public class CCMenu : CCNode
    {
        CCMenuItem selectedItem;

        public CCMenu(params CCMenuItem[] items)
        {
            foreach (CCMenuItem item in items)
                AddChild(item);

            var listener = new CCEventListenerTouchOneByOne();
            listener.IsSwallowTouches = true;
            listener.OnTouchBegan = TouchBegan;
            listener.OnTouchMoved = TouchMoved;
            listener.OnTouchEnded = TouchEnded;
            AddEventListener(listener);
        }

        internal override void AddedToScene()
        {
            CCScene scene = Scene;
            if (scene.GameView != null)
            {
                CCSize design = scene.GameView.DesignSize;
                Position = new CCPoint(design.Width / 2, design.Height / 2);
            }
        }

        bool TouchBegan(CCTouch touch, CCEvent touchEvent)
        {
            for (CCNode node = this; node != null; node = node.Parent)
                if (!node.Visible)
                    return false;
            selectedItem = ItemForTouch(touch);
            return selectedItem != null;
        }

        void TouchMoved(CCTouch touch, CCEvent touchEvent)
        {
            selectedItem = ItemForTouch(touch);
        }

        void TouchEnded(CCTouch touch, CCEvent touchEvent)
        {
            CCMenuItem item = selectedItem;
            selectedItem = null;
            if (item != null)
                item.Activate();
        }

        // The topmost visible item whose box holds the touch.
        CCMenuItem ItemForTouch(CCTouch touch)
        {
            if (Children == null)
                return null;
            for (int i = Children.Count - 1; i >= 0; i--)
                if (Children[i] is CCMenuItem item && item.Visible && item.HitBox.ContainsPoint(touch.Location))
                    return item;
            return null;
        }
    }

    public class CCMenuItem : CCNode
    {
        readonly Action<object> target;

        internal CCMenuItem(Action<object> target)
        {
            this.target = target;
            AnchorPoint = new CCPoint(0.5f, 0.5f);
        }

        internal virtual CCRect HitBox
        {
            get { return BoundingBoxTransformedToWorld; }
        }

        internal void Activate()
        {
            if (target != null)
                target(this);
        }
    }

    public class CCMenuItemLabel : CCMenuItem
    {
        readonly CCLabel label;

        public CCMenuItemLabel(CCLabel label, Action<object> target = null) : base(target)
        {
            this.label = label;
            label.AnchorPoint = new CCPoint(0, 0);
            ContentSize = new CCSize(label.ContentSize.Width * label.ScaleX, label.ContentSize.Height * label.ScaleY);
            AddChild(label);
        }

        internal override CCRect HitBox
        {
            get { return label.BoundingBoxTransformedToWorld; }
        }
    }
}
