/*
 * Defines a touchable rectangle with a centred caption. The CCNode is created lazily on first
 * access. Draw rebuilds the children from Width, Height, Color, IsSelected and Caption, and
 * changing those properties shows nothing until Draw is called again. Each constructor registers a
 * touch listener whose handler tests the first touch against the bounds in world space and raises
 * Click on a hit.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Fenvivel.Utils;
using System;
using System.Collections.Generic;

namespace Fenvivel.Entities.UI
{
    public class Button
    {
        [NonSerialized]
        private CCNode node;
        public CCNode Node
        {
            get
            {
                if (node == null)
                    node = new CCNode();
                return node;
            }
        }
        /// <summary>
        /// Bounds are local, with the origin at 0,0; the touch handler shifts them to world space.
        /// </summary>
        public CCRect BoundingBox
        {
            get
            {
                return new CCRect(0,0, Width, Height);
            }
        }


        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        public event ClickEventHandler Click;

        public string Caption { get; set; }
        public bool IsSelected { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public CCColor4B Color { get; set; }

        public float FontSize { get; set; }

        public Button(string caption, float width, float height, float fontSize = 22, bool visible=true)
        {
            FontSize = fontSize;
            Caption = caption;
            Width = width;
            Height = height;
            // The default fill is dark and mostly transparent. With visible false, nothing is
            // drawn, but the touch listener is still added.
            Color = new CCColor4B(20, 20, 20,70);
            if (visible)
                Draw();

            AddTouchListner();
        }

        private void AddTouchListner()
        {
            var touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            Node.AddEventListener(touchListener);
        }

        public Button(string caption, float width, float height, float fontSize, CCColor4B color)
        {
            FontSize = fontSize;
            Caption = caption;
            Width = width;
            Height = height;
            Color = color;
            Draw();
            AddTouchListner();
        }

        internal void Draw()
        {
            try
            {
                // Clears the previous rectangle and label first, so repeated calls do not stack
                // children.
                Node.RemoveAllChildren(true);
                var node = new CCDrawNode();
                // The border is orange when IsSelected is set and light grey otherwise; the fill
                // is Color in both cases.
                if (IsSelected)
                    node.DrawRect(new CCRect(0, 0, Width, Height), Color, 1, new CCColor4B(255, 110, 0, 100));
                else
                    node.DrawRect(new CCRect(0, 0, Width, Height), Color, 1, new CCColor4B(200, 200, 200, 100));
                Node.AddChild(node, 0);
                // The label font is 3 points larger than FontSize and is centred on the rectangle,
                // with z 102 so it draws over the rectangle at z 0.
                var label = MC.Curr.GetLabel(Caption, (int)FontSize + 3, "CloisterBlack");
                label.IsAntialiased = true;
                label.HorizontalAlignment = CCTextAlignment.Center;
                label.PositionX =  Width * 0.5f;
                label.PositionY = Height * 0.5f;
                Node.AddChild(label, 102);
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);

            }
        }

        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                // Touches are ignored while the node is hidden, and only the first touch in the
                // list is tested.
                if (!Node.Visible)
                    return;
                if (touches.Count > 0)
                {
                    var touch = touches[0];
                    CCRect boundingBox = BoundingBox;
                    // Example: node at world (100, 50), Width 80, Height 40 gives a hit box
                    // spanning x 100 to 180 and y 50 to 90.
                    boundingBox.Origin += Node.PositionWorldspace;
                    if (boundingBox.ContainsPoint(touch.Location))
                        OnClick(EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }
    }
}
