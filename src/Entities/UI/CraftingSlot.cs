using CocosSharp;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading.Tasks;

namespace Fenvivel.Entities.UI
{
    /// <summary>
    /// A single crafting slot
    /// </summary>
    public class CraftingSlot
    {
        /// <summary>
        /// The root CCNode for the inventory slot
        /// </summary>
        [NonSerialized]
        private CCNode node;

        /// <summary>
        /// Holds the count label; Draw detaches it from Node, and only UpdateLabel re-attaches it.
        /// </summary>
        private CCNode labelNode;
        /// <summary>
        /// Gets the root CCNode for the Crafting slot
        /// </summary>
        public CCNode Node
        {
            get
            {
                // Created on first access, so Node is usable even though the backing field is not
                // serialized.
                if (node == null)
                    node = new CCNode();
                return node;
            }
        }

        /// <summary>
        /// Gets the bounding box of the slot in x and y from center (0,0)
        /// </summary>
        public CCRect BoundingBox
        {
            get
            {
                // Fixed 64x64 box starting at the slot's origin, matching the 32*scale frame at
                // the default scale of 2.
                return new CCRect(0, 0, 64, 64);
            }
        }

        /// <summary>
        /// Gets or sets the inventory item associated with this crafting slot
        /// </summary>
        public InventoryItem InventoryItem { get; set; }

        /// <summary>
        /// Gets or sets the X position of the slot
        /// </summary>
        public float X { get; set; }

        /// <summary>
        /// Gets or sets the Y position of the slot
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// Gets a value indicating whether the slot is currently selected
        /// </summary>
        public bool IsSelected { get; internal set; }

        /// <summary>
        /// Gets or sets the recipe associated with this crafting slot
        /// </summary>
        public Recipe Recipe { get; set; }

        /// <summary>
        /// Green bar for knowledge gains
        /// </summary>
        public float GreenBar { get; internal set; }

        [NonSerialized]
        private CCDrawNode drawNode = new CCDrawNode();

        public bool ShowCount = true;

        public CraftingSlot()
        {
            labelNode = new CCNode();
            // Label layer sits at z 121, above the item (100) and the frame (0).
            Node.AddChild(labelNode, 121);
}

        internal void DrawWithEntity(Type type)
        {
            // Draw clears all children first, so the preview entity must be added after it.
            Draw();
            // Created by full type name from this assembly without Initialize, and shown faded at
            // opacity 70 in the slot centre (32, 32).
            GameEntity entity = (GameEntity)System.Activator.CreateInstance(
                                Assembly.GetExecutingAssembly().GetName().Name,
                                type.ToString()).Unwrap();
            entity.Sprite.Opacity = 70;
            entity.Sprite.PositionX = 32;
            entity.Sprite.PositionY = 32;
            Node.AddChild(entity.Sprite, 0);
        }

        /// <summary>
        /// Draw the crafting slot with its associated inventory item, if any
        /// </summary>
        internal void Draw(float scale = 2f, float borderWidth = 2)
        {
            try
            {
                // Clearing first makes Draw repeatable; every child is added again below.
                Node.RemoveAllChildren();
                drawNode.Clear();
                Node.PositionX = X;
                Node.PositionY = Y;

                // Scale 2 gives a 64x64 frame; the border is orange when selected and grey
                // otherwise.
                float width = 32 * scale;
                float height = 32 * scale;

                if (IsSelected)
                    drawNode.DrawRect(new CCRect(0, 0, width, height), new CCColor4B(20, 20, 20, 0), borderWidth, new CCColor4B(255, 110, 0, 100));
                else
                    drawNode.DrawRect(new CCRect(0, 0, width, height), new CCColor4B(20, 20, 20, 0), borderWidth, new CCColor4B(200, 200, 200, 100));

                Node.AddChild(drawNode, 0);

                if (this.InventoryItem != null && !string.IsNullOrEmpty(this.InventoryItem.ItemType))
                {
                    // A fresh entity is built from the item's type name on every Draw instead of
                    // reusing the stored item's entity.
                    InventoryItem invItem = new InventoryItem();
                    ObjectHandle handle = System.Activator.CreateInstance(
                                    Assembly.GetExecutingAssembly().GetName().Name,
                                    this.InventoryItem.ItemType);
                    invItem.Entity = (GameEntity)handle.Unwrap();
                    invItem.Entity.Initialize();
                    invItem.Entity.ApplyPhysics = false;
                    // Sprites over 35 on either side are shrunk to 0.4*scale and positioned by
                    // their own size; a 64x64 sprite at scale 2 lands at X 32, Y 32.
                    if (invItem.Entity.Sprite.ContentSize.Width > 35f || invItem.Entity.Sprite.ContentSize.Height > 35f)
                    {
                        invItem.Entity.Sprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
                        invItem.Entity.Sprite.PositionX = invItem.Entity.Sprite.ContentSize.Width / 2 * (0.5f * scale);
                        invItem.Entity.Sprite.PositionY = invItem.Entity.Sprite.ContentSize.Height / 2 * (0.5f * scale);
                        invItem.Entity.Sprite.Scale = 0.4f * scale;
                    }
                    else
                    {
                        // Small sprites scale by 0.85*scale (1.7 at scale 2) with their node
                        // centred at 16*scale, which is 32 by default.
                        invItem.Entity.Sprite.Scale = 0.85f * scale;
                        invItem.Entity.Sprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
                        invItem.Entity.Node.PositionX = 16 * scale;
                        invItem.Entity.Node.PositionY = 16 * scale;
                    }
                    Node.AddChild(invItem.Entity.Node, 100);
                }
                UpdateGreenBar();
                UpdateLabel();
            }
            catch (Exception e)
            {
                // Failures are logged and the slot may be left partly drawn.
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Update the green bar to represent knowledge
        /// </summary>
        private void UpdateGreenBar()
        {
            // Drawn only strictly between 0 and 1; no knowledge or complete knowledge draws no
            // bar.
            if (GreenBar > 0 && GreenBar < 1)
            {
                CCColor4B greenColor = new CCColor4B(0, 200, 0, 150);
                // A quarter or less turns the bar red.
                if (GreenBar <= 0.25f) greenColor = new CCColor4B(200, 0, 0, 150);
                // Runs from x 2 to GreenBar*60; for example 0.5 ends at x 30.
                drawNode.DrawLine(new CCPoint(2, 4), new CCPoint(GreenBar * (60) + 0, 4), 2, greenColor);
            }
        }
        public void UpdateLabel()
        {
            int fontsize = 35;
            // A count appears only when ShowCount is set and more than one item is held.
            if (ShowCount && this.InventoryItem != null && this.InventoryItem.Count > 1)
            {
                labelNode.RemoveAllChildren();

                var label = MC.Curr.GetLabel(this.InventoryItem.Count.ToString(), fontsize, "CloisterBlack");
                label.IsAntialiased = true;
                // Placed at (32, 32), the middle of the default 64x64 frame.
                label.PositionX = 32;
                label.PositionY = 32;
                labelNode.AddChild(label, 0);
                // Draw detaches the layer; while it is still attached it is not added again.
                if (labelNode.Parent == null)
                    Node.AddChild(labelNode, 121);
            }
        }
    }
}
