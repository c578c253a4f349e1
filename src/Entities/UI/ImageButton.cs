using CocosSharp;
using Fenvivel.Utils;
using Fenvivel.Shared.Entities.UI;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Shared.Entities.GameEntities.Civilizations;
using System;
using System.Collections.Generic;

namespace Fenvivel.Entities.UI
{
    /// <summary>
    /// A button drawn with a frame of the sprite sheet, with an optional caption on top. It also
    /// carries whatever the click handler needs to know (Entity, ButtonAction, Index, ...).
    /// </summary>
    public class ImageButton
    {
        [NonSerialized]
        private CCNode node;
        public CCNode Node
        {
            get
            {
                // Created lazily, as in Button, because the field is not serialized.
                if (node == null)
                    node = new CCNode();
                return node;
            }
        }

        [NonSerialized]
        private CCSprite image;
        [NonSerialized]
        private CCDrawNode selectionFrame;

        private float width;
        private float height;
        private bool flipY;
        private bool flipX;

        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        public event ClickEventHandler Click;

        /// <summary>
        /// The sheet frame drawn by Draw(null); an empty name draws no image.
        /// </summary>
        public string SpriteFileName { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// The caption label, null for a button made without a caption.
        /// </summary>
        public CCLabel Label { get; private set; }
        public CCColor3B TextColor
        {
            get { return Label.Color; }
            set { Label.Color = value; }
        }
        /// <summary>
        /// Only a flag for the click handlers; the callers set the matching "...Active.png" image
        /// themselves.
        /// </summary>
        public bool IsActive { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// A disabled button is drawn greyed and raises no Click.
        /// </summary>
        public bool Enabled { get; set; }

        public GameEntity Entity { get; set; }
        public ButtonAction ButtonAction { get; set; }
        public int Index { get; set; }
        public DiplomaticRelation DiplomaticRelation { get; set; }
        internal DiplomacyAnswer DiplomaticAnswer { get; set; }
        public Civilization ChosenCiv { get; set; }

        /// <summary>
        /// flipX mirrors the image horizontally (the crafting screen's left arrow reuses the right
        /// arrow's frame), flipY vertically.
        /// </summary>
        public ImageButton(string spriteFileName, int width, int height, bool flipY, bool flipX)
        {
            SpriteFileName = spriteFileName;
            this.width = width;
            this.height = height;
            this.flipY = flipY;
            this.flipX = flipX;
            Enabled = true;
            Draw(null);
            AddTouchListner();
        }

        public ImageButton(string caption, int fontSize, string spriteFileName, int width, int height, bool flipY = false, bool flipX = false)
            : this(spriteFileName, width, height, flipY, flipX)
        {
            Caption = caption;
            // The label is kept for the button's life; Draw only changes its text, so a colour
            // set on Label stays.
            Label = MC.Curr.GetLabel(caption, fontSize, "CloisterBlack");
            Label.HorizontalAlignment = CCTextAlignment.Center;
            Label.PositionX = width * 0.5f;
            Label.PositionY = height * 0.5f;
            Node.AddChild(Label, 102);
        }

        private void AddTouchListner()
        {
            var touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            Node.AddEventListener(touchListener);
        }

        /// <summary>
        /// Rebuilds the image from the given sprite's frame, or from SpriteFileName when sprite is
        /// null, and the selection frame, and shows the current Caption.
        /// </summary>
        internal void Draw(CCSprite sprite = null)
        {
            try
            {
                if (image != null)
                    Node.RemoveChild(image, true);
                if (selectionFrame != null)
                    Node.RemoveChild(selectionFrame, true);
                image = null;
                selectionFrame = null;

                if (sprite != null)
                    image = new CCSprite(sprite.SpriteFrame);
                else if (!string.IsNullOrEmpty(SpriteFileName))
                    image = new CCSprite(GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == SpriteFileName));

                if (image != null)
                {
                    image.BlendFunc = CCBlendFunc.AlphaBlend;
                    image.AnchorPoint = new CCPoint(0, 0);
                    // The image fills the button's box, so a unit sprite fits a 27x27 slot and
                    // what is drawn is what HandleTouchesBegan hit-tests.
                    image.ScaleX = width / image.ContentSize.Width;
                    image.ScaleY = height / image.ContentSize.Height;
                    image.FlipX = flipX;
                    image.FlipY = flipY;
                    if (!Enabled)
                        image.Color = new CCColor3B(128, 128, 128);
                    Node.AddChild(image, 0);
                }

                // A selected button gets the same orange border as a selected Button.
                if (IsSelected)
                {
                    selectionFrame = new CCDrawNode();
                    selectionFrame.DrawRect(new CCRect(0, 0, width, height), new CCColor4B(0, 0, 0, 0), 1, new CCColor4B(255, 110, 0, 100));
                    Node.AddChild(selectionFrame, 1);
                }

                if (Label != null)
                    Label.Text = Caption;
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
                if (!Enabled)
                    return;
                // The listener stays while the button or a panel holding it is hidden, so a tap
                // counts only when the node and all its parents are visible.
                for (CCNode n = Node; n != null; n = n.Parent)
                {
                    if (!n.Visible)
                        return;
                }
                if (touches.Count > 0)
                {
                    var touch = touches[0];
                    // The box starts at the node's world position and is scaled with the node
                    // (the leader heads are drawn at half size).
                    CCRect boundingBox = new CCRect(0, 0, width * Node.ScaleX, height * Node.ScaleY);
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
