using CocosSharp;
using System;
using System.Collections.Generic;
using Fenvivel.Utils;

namespace Fenvivel.Entities.UI
{
    /// <summary>
    /// This class represents a music slider UI, but is generic enough to be a VERY flexible 
    /// framework for different Slider UI Controls.
    /// </summary>
    public class Slider
    {
        /// <summary>
        /// The physical UI Node
        /// </summary>
        [NonSerialized()]
        private CCNode node;

        /// <summary>
        /// Holds the drawing part of the nice slider.
        /// </summary>
        [NonSerialized()]
        private CCDrawNode drawNode;

        /// <summary>
        /// Gets the UI Node
        /// </summary>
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
        /// Set when a touch begins inside the slider and cleared when any touch ends. While it is
        /// set, dragging changes the value.
        /// </summary>
        public bool IsHolding;

        /// <summary>
        /// Gets a bounding box for the slider.
        /// </summary>
        public CCRect BoundingBox
        {
            get
            {
                // The box is 20 high. HandleTouchesBegan shifts it down by 10 so it is centred on
                // the track at Y 0.
                return new CCRect(0, 0, Width, 20);
            }
        }

        /// <summary>
        /// How wide is the slider
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// The minimum slider value.
        /// </summary>
        public float MinValue { get; set; }

        /// <summary>
        /// The maximum slider value.
        /// </summary>
        public float MaxValue { get; set; }

        /// <summary>
        /// The current slider value.
        /// </summary>
        public float CurrentValue { get; set; }

        /// <summary>
        /// Called when the slider value has changed.
        /// </summary>
        public event ClickEventHandler Change;

        /// <summary>
        /// Called when the selection happened, this event is called.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnChange(EventArgs e)
        {
            if (Change != null)
                Change(this, e);
        }

        /// <summary>
        /// Create a slider.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        public Slider(float width, float minValue, float maxValue)
        {
            Width = width;
            MinValue = minValue;
            MaxValue = maxValue;

            //Set a default
            CurrentValue = 0;

            //Draw the slider.
            Draw();

            //Add a touch listner.
            AddTouchListner();
        }

        private void AddTouchListner()
        {
            CCEventListenerTouchAllAtOnce touchListenerAllAtOnce = new CCEventListenerTouchAllAtOnce();
            touchListenerAllAtOnce.OnTouchesBegan = HandleTouchesBegan;
            touchListenerAllAtOnce.OnTouchesMoved = HandleTouchesMoved;
            touchListenerAllAtOnce.OnTouchesEnded = HandleTouchesEnded;
            Node.AddEventListener(touchListenerAllAtOnce);
        }

        /// <summary>
        /// Any touch ending releases the hold, even one outside the slider.
        /// </summary>
        private void HandleTouchesEnded(List<CCTouch> touches, CCEvent touchEvent)
        {
            IsHolding = false;
        }

        /// <summary>
        /// Draws the UI.
        /// </summary>
        internal void Draw()
        {
            try
            {
                if (drawNode == null)
                {
                    drawNode = new CCDrawNode();
                    Node.AddChild(drawNode);
                }

                drawNode.Clear();
                // Three stacked 1-pixel lines from Y -1 to 1 form the track, with end caps at 0
                // and Width.
                drawNode.DrawLine(new CCPoint(0, 1), new CCPoint(Width, 1), 1, new CCColor4B(48, 42, 52, 255));
                drawNode.DrawLine(new CCPoint(0, 0), new CCPoint(Width, 0), 1, new CCColor4B(210, 125, 44, 255));
                drawNode.DrawLine(new CCPoint(0, -1), new CCPoint(Width, -1), 1, new CCColor4B(20, 12, 28, 255));
                drawNode.DrawLine(new CCPoint(0, -1), new CCPoint(0, 1), 1, new CCColor4B(20, 12, 28, 255));
                drawNode.DrawLine(new CCPoint(Width, -1), new CCPoint(Width, 1), 1, new CCColor4B(20, 12, 28, 255));

                // The knob sits at the value's share of MaxValue, and MinValue plays no part.
                // Width 200, MaxValue 100 and CurrentValue 25 put it at X 50.
                float sliderValuewidth = (CurrentValue / MaxValue) * Width;

                drawNode.DrawSolidCircle(new CCPoint(sliderValuewidth, 0), 4, new CCColor4B(210, 125, 44, 255));
                drawNode.DrawCircle(new CCPoint(sliderValuewidth, 0), 4, new CCColor4B(20, 12, 28, 255));
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                //Do nothing if we are not visible, or enabled.
                if (!Node.Visible)
                    return;

                #region Tap on Slider
                // Only the first touch is used.
                if (touches.Count > 0)
                {
                    var touch = touches[0];
                    var bb = BoundingBox;
                    bb.Origin += Node.PositionWorldspace;
                    bb.Origin.Y -= (BoundingBox.MaxY/2);
                    if (bb.ContainsPoint(touch.Location))
                    {
                        IsHolding = true;

                        // A tap 50 units past the left edge of a 200-wide slider with MaxValue 100
                        // gives 25. Listeners are notified before the knob is redrawn.
                        var tapPercentOfSlider = (touch.Location.X - bb.MinX) / Width;
                        CurrentValue = tapPercentOfSlider * MaxValue;
                        OnChange(EventArgs.Empty);
                        Draw();
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        private void HandleTouchesMoved(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                //Do nothing if we are not visible, or enabled.
                if (!Node.Visible)
                    return;

                #region Drag to change the Slider value.
                if (touches.Count > 0)
                {
                    var touch = touches[0];
                    var bb = BoundingBox;
                    bb.Origin += Node.PositionWorldspace;

                    // Dragging changes the value only after a touch began on the slider. The
                    // finger may then leave the box.
                    if (IsHolding)
                    {
                        // Clamped to 0..1 because the finger can move past either end. Only X is
                        // used, so no vertical shift is needed here.
                        var tapPercentOfSlider = (touch.Location.X - bb.MinX) / Width;
                        if (tapPercentOfSlider < 0)
                            tapPercentOfSlider = 0;

                        if (tapPercentOfSlider > 1)
                            tapPercentOfSlider = 1;

                        CurrentValue = tapPercentOfSlider * MaxValue;
                        OnChange(EventArgs.Empty);
                        Draw();
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }
    }
}
