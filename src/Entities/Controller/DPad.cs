/*
 * A touch joystick drawn as a CocosSharp node: the constructor draws the ring sprite, registers
 * the touch listener, adds the knob at Center and schedules Activity each frame. Touch begin and
 * move put the knob along the touch direction, capped at Radius - KnobRadius from Center. Touch
 * end clears IsHolding, and Activity then eases the knob back. Callers read the offset through
 * HorizontalRatio, VerticalRatio or Vector, and read UsedTimeout as seconds since the last touch.
 * Draw must run before the knob is added, since it clears every child of Node.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CocosSharp;
using Fenvivel.Utils;

namespace Fenvivel.Entities.Controller
{
    public class DPad
    {
        [NonSerialized]
        CCNode node;
        /// <summary>
        /// Created on first read, so the constructor's Draw and listener setup can use it before
        /// anything else sets it.
        /// </summary>
        public CCNode Node
        {
            get
            {
                if (node == null)
                {
                    node = new CCNode();
                }
                return node;
            }
        }

        private float KnobRadius = 12;

        [NonSerialized]
        CCNode knob;

        [NonSerialized]
        public CCSprite Sprite;
        public string SpriteFileName { get; set; }
        public float Radius { get; set; }

        public bool IsHolding;

        public float UsedTimeout { get; internal set; }

        /// <summary>
        /// Half of Radius on each axis, where Draw also places the ring sprite; every knob offset
        /// is measured from this point.
        /// </summary>
        public CCPoint Center
        {
            get
            {
                return new CCPoint(Radius * 0.5f, Radius * 0.5f);
            }
        }

        /// <summary>
        /// Knob offset as a percentage of Radius, positive to the right. Touches clamp the knob to
        /// Radius - KnobRadius, so with Radius 100 a drag gives at most 88.
        /// </summary>
        public float HorizontalRatio
        {
            get
            {
                return (((knob.PositionX - Center.X) / Radius) * 100);
            }
        }

        /// <summary>
        /// Same scale as HorizontalRatio, positive upward.
        /// </summary>
        public float VerticalRatio
        {
            get
            {
                return ((knob.PositionY - Center.Y) / Radius) * 100;
            }
        }

        /// <summary>
        /// Raw knob offset in points, not scaled: a knob at Center plus (30, -40) gives (30, -40),
        /// length 50.
        /// </summary>
        public CCVector2 Vector
        {
            get
            {
                return new CCVector2((knob.PositionX - Center.X), (knob.PositionY - Center.Y));
            }
        }

        public CCRect BoundingBox
        {
            get
            {
                return new CCRect(0, 0, Radius * 2, Radius * 2);
            }
        }

        public DPad(string spriteFileName, float radius)
        {
			SpriteFileName = spriteFileName;
			Radius = radius;

            // Draw clears all children of Node, so it runs before the knob is added; the listener
            // ties touches to Node.
            Draw();
            AddTouchListner();

            knob = new CCNode();
			var sprite = new CCSprite(GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == "dPadPypec.png"));
			sprite.BlendFunc = CCBlendFunc.NonPremultiplied;
			knob.AddChild(sprite, 103);
			knob.Position = Center;
			Node.AddChild(knob, 0);
            Node.Schedule(Activity);
        }

        /// <summary>
        /// While not held, each axis moves 4 points per call toward Center, whatever the frame
        /// time, and the last step stops on Center.
        /// </summary>
        void Activity(float seconds)
        {
            try
            {
                if (!IsHolding)
                {
                    if (knob.Position.X < Center.X)
                        knob.PositionX += Math.Min(4, Center.X - knob.PositionX);
                    if (knob.Position.X > Center.X)
                        knob.PositionX -= Math.Min(4, knob.PositionX - Center.X);

                    if (knob.Position.Y < Center.Y)
                        knob.PositionY += Math.Min(4, Center.Y - knob.PositionY);
                    if (knob.Position.Y > Center.Y)
                        knob.PositionY -= Math.Min(4, knob.PositionY - Center.Y);
                }
                // Counts up every frame, held or not; HandleTouchesMoved resets it to zero, so it
                // gives seconds since a touch last began or moved.
                UsedTimeout += seconds;
            }
            catch (Exception e)
            {
                Utils.MC.Curr.ShowException(e);
            }
        }

        void AddTouchListner()
        {
            var touchListener = new CCEventListenerTouchAllAtOnce();
            // Began shares the moved handler, so the first touch both starts holding and places
            // the knob.
            touchListener.OnTouchesBegan = HandleTouchesMoved;
			touchListener.OnTouchesMoved = HandleTouchesMoved;
            touchListener.OnTouchesEnded = HandleTouchesEnded;
            Node.AddEventListener(touchListener);
        }

        internal void Draw()
        {
            try
            {
                Node.RemoveAllChildren(true);
                var background = new CCSprite(GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == SpriteFileName));
				background.BlendFunc = CCBlendFunc.NonPremultiplied;
				background.PositionX = Radius * 0.5f;
				background.PositionY = Radius * 0.5f;
				Node.AddChild(background, 102);
            }
            catch (Exception e)
            {
                Utils.MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Only releases the knob; Activity brings it back to Center on later frames.
        /// </summary>
        void HandleTouchesEnded(List<CCTouch> touches, CCEvent touchEvent)
        {
            IsHolding = false;
        }

        void HandleTouchesMoved(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                UsedTimeout = 0;
                if (touches.Count > 0)
                {
                    // Only the first touch counts; its position is made relative to Node's world
                    // position, the frame Center uses.
                    var location = touches[0].Location - Node.PositionWorldspace;
                    // Holding starts only when a touch lands within Radius - KnobRadius of
                    // Center. After that, touches outside still drag the knob until the touches
                    // end.
                    if (CCPoint.Distance(Center, location) < (Radius - KnobRadius))
                        IsHolding = true;
                    
                    if (IsHolding)
                    {
                        var angleX = location.X - Center.X; //Ajdacent
                        // Atan2 gives degrees counterclockwise from +X; subtracting 90 and
                        // negating turns that into clockwise degrees from straight up, the angle
                        // RotateVector expects. A touch straight right gives 0, then 90.
                        var angle = ((CCMathHelper.ToDegrees((float)Math.Atan2(location.Y - Center.Y, angleX))) - 90) * -1;

                        float distance = CCPoint.Distance(Center, location);
                        // Keeps the knob inside the ring. With Radius 100 and KnobRadius 12, a
                        // touch 200 away still places it 88 from Center.
                        if (distance > (Radius - KnobRadius))
                            distance = Radius - KnobRadius;

						// Starts pointing up at the capped length, then turns by angle; with angle
						// 90, (0, 88) becomes (88, 0).
						var vector = new CCVector2(0, distance);
                        VectorHelpers.RotateVector(ref vector, angle);

						knob.Position = new CCPoint(Center.X + vector.X, Center.Y + vector.Y);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.MC.Curr.LogException(e);
            }
        }
    }
}
