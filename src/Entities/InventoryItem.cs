using System;
using CocosSharp;
using Fenvivel.Utils;

namespace Fenvivel.Entities
{
    /// <summary>
    /// One stack of an inventory: the entity it shows, how many are held, and the entity's full
    /// type name, by which stacks are matched and entities are created again. The slot's nodes are
    /// not saved; they are made again when first used.
    /// </summary>
    [Serializable]
    public class InventoryItem
    {
        public GameEntity Entity { get; set; }
        public int Count { get; set; }
        public string ItemType { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// The slot's place in the inventory strip.
        /// </summary>
        public int Index { get; set; }

        [NonSerialized]
        CCNode node;
        [NonSerialized]
        CCDrawNode drawNode;
        [NonSerialized]
        CCLabel itmCountLabel;

        /// <summary>
        /// The slot node, which the inventory places in its strip.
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
        /// Drawn on for the wear bar, centred on the slot's origin, and hit-tested for touches.
        /// </summary>
        public CCDrawNode DrawNode
        {
            get
            {
                if (drawNode == null)
                    Initialize();
                return drawNode;
            }
        }

        /// <summary>
        /// The count label, which the inventory hangs on the entity's node.
        /// </summary>
        public CCLabel ItmCountLabel
        {
            get
            {
                if (itmCountLabel == null)
                    Initialize();
                return itmCountLabel;
            }
        }

        /// <summary>
        /// Makes a new draw node in the slot node and a new count label. Node itself is kept, as
        /// the inventory strip may already hold it.
        /// </summary>
        public void Initialize()
        {
            Node.RemoveAllChildren();

            drawNode = new CCDrawNode();
            // The slot is 64x64, like a crafting slot.
            drawNode.ContentSize = new CCSize(64, 64);
            Node.AddChild(drawNode);

            itmCountLabel = MC.Curr.GetLabel("", 30, "CloisterBlack");
            UpdateLabel();
        }

        public void UpdateLabel()
        {
            // As in the crafting slots, a count shows only when more than one item is held.
            if (Count > 1)
                ItmCountLabel.Text = Count.ToString();
            else
                ItmCountLabel.Text = "";
        }

        /// <summary>
        /// A new stack with the same entity, type and count. Its selection and slot stay with the
        /// original.
        /// </summary>
        public InventoryItem Clone()
        {
            var item = new InventoryItem();
            item.Entity = Entity;
            item.ItemType = ItemType;
            item.Count = Count;
            return item;
        }
    }
}
