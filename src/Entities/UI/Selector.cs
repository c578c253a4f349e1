using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Entities.GameEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenvivel.Utils;

namespace Fenvivel.Entities.UI
{
    /// <summary>
    /// This class represents a selector UI
    /// </summary>
    public class Selector
    {
        /// <summary>
        /// The physical UI Node
        /// </summary>
        [NonSerialized()]
        private CCNode node;

        /// <summary>
        /// How many items fit in a page?
        /// </summary>
        public int ItemsPerPage;

        /// <summary>
        /// The current selected item.
        /// </summary>
        public GameEntity CurrentEntity;

        /// <summary>
        /// All the game entities we want to select from.
        /// </summary>
        public List<GameEntity> Items;

        /// <summary>
        /// The height of each item.
        /// </summary>
        public float ItemHeight;

        /// <summary>
        /// The index of the first item on the page.
        /// </summary>
        private int firstItemIndex;

        /// <summary>
        /// Item holder node.
        /// </summary>
        [NonSerialized()]
        private CCNode itemsNode;

        private ImageButton arrowUp;
        private ImageButton arrowDown;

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
        /// Happens when the Selection has changed.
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
        /// Do we want to show sprites next to the the captions?
        /// </summary>
        public bool ShowSprites { get; set; }

        /// <summary>
        /// Items must be assigned before rows can appear. While Items is null, the exception from
        /// the Draw below is caught and logged.
        /// </summary>
        public Selector(float itemHeight, int itemsPerPage)
        {
            ShowSprites = true;
            ItemsPerPage = itemsPerPage;
            ItemHeight = itemHeight;

            //Create a node to hold the action items.
            itemsNode = new CCNode();
            Node.AddChild(itemsNode);

            //Create the arrow up button
            arrowUp = new ImageButton(" ", 15, "arrowUp.png", 14, 14, false);
            arrowUp.Node.PositionX = 0;
            // The up arrow sits at the top of the page. With ItemHeight 22 and 5 items per page, Y
            // = 105.
            arrowUp.Node.PositionY = (ItemHeight * ItemsPerPage) - 5;
            arrowUp.Click += ArrowUp_Click;
            Node.AddChild(arrowUp.Node);

            //Create the arrow down button
            arrowDown = new ImageButton(" ", 15, "arrowDown.png", 14, 14, false);
            arrowDown.Node.PositionX = 0;
            arrowDown.Node.PositionY = 5;
            arrowDown.Click += ArrowDown_Click;
            Node.AddChild(arrowDown.Node);

            Draw();
        }

        /// <summary>
        /// Arrow down click - Scrolls down by one item.
        /// </summary>
        private void ArrowDown_Click(object sender, EventArgs e)
        {
            // Clicks on hidden arrows are ignored, so the visibility set by Draw gates scrolling.
            if (((ImageButton)sender).Node.Visible)
            {
                //We can scroll down.
                if (firstItemIndex + 1 < Items.Count())
                    firstItemIndex++;

                Draw();
            }
        }

        /// <summary>
        /// Arrow up click - Scrolls up by one item.
        /// </summary>
        private void ArrowUp_Click(object sender, EventArgs e)
        {
            if (((ImageButton)sender).Node.Visible)
            {
                //We can scroll up.
                if (firstItemIndex - 1 >= 0)
                    firstItemIndex--;

                Draw();
            }
        }

        /// <summary>
        /// Draws the UI.
        /// </summary>
        internal void Draw()
        {
            try
            {
                // Draw rebuilds the whole page each time, so the old rows and their select buttons
                // are removed first.
                itemsNode.RemoveAllChildren(true);

                if (firstItemIndex > 0)
                    arrowUp.Node.Visible = true;
                else
                    arrowUp.Node.Visible = false;

                // The down arrow shows only when there are more items than fit on a page and the
                // first row is not the last item. With 10 items and 3 per page, a first index of 9
                // hides it.
                if (firstItemIndex + 1 < Items.Count && Items.Count > ItemsPerPage)
                    arrowDown.Node.Visible = true;
                else
                    arrowDown.Node.Visible = false;

                float positionY = 0;
                // The end index is exclusive and clamped to the list. With 10 items, a first index
                // of 8 and 3 per page, items 8 and 9 are shown.
                var lastItem = Math.Min(Items.Count, firstItemIndex + ItemsPerPage);

                for (int i = firstItemIndex; i < lastItem; i++)
                {
                    var item = Items[i];
                    //Set a default current selection.
                    if (ItemsPerPage == 1)
                        CurrentEntity = item;

                    var itemNode = new CCNode();
                    itemNode.PositionX = 40;
                    // Rows start at Y 23 and step down 22 each, whatever ItemHeight is.
                    itemNode.PositionY = 23 + positionY;
                    itemsNode.AddChild(itemNode);

                    if (ShowSprites)
                    {
                        //Itam Image
                        var itemSprite = new CCSprite(item.Sprite.SpriteFrame);
                        // Needs item.Sprite to be non-null. Otherwise the exception is logged and
                        // the rest of the rows are not drawn.
                        itemSprite.Scale = item.Node.ScaleX;

                        itemNode.AddChild(itemSprite);
                    }

                    //Captions
                    var itemCaption = MC.Curr.GetLabel(item.Caption, 28, "Munro");
                    // Captions are half size next to a sprite, and full size further left when
                    // sprites are hidden.
                    itemCaption.Scale = .5f;
                    if (ShowSprites)
                        itemCaption.PositionX = 98;
                    else
                    {
                        itemCaption.PositionX = 85;
                        itemCaption.Scale = 1f;
                    }

                    itemCaption.Dimensions = new CCSize(200, 28);
                    itemCaption.HorizontalAlignment = CCTextAlignment.Left;
                    itemCaption.VerticalAlignment = CCVerticalTextAlignment.Center;
                    itemNode.AddChild(itemCaption);

                    if (ItemsPerPage > 1)
                    {
                        var selectButton = new ImageButton("选择", 15, "buttonSmall.png", 34, 19, false, false);
                        selectButton.Label.Color = new CCColor3B(133, 76, 48);
                        selectButton.Entity = item;
                        selectButton.Node.PositionY = -9;
                        selectButton.Click += new ClickEventHandler(SelectButton_Click);
                        selectButton.Node.PositionX = 72;
                        itemNode.AddChild(selectButton.Node);
                    }

                    positionY -= 22;
                }
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }

        /// <summary>
        /// Select Button click.
        /// </summary>
        private void SelectButton_Click(object sender, EventArgs e)
        {
            var selectedButton = (ImageButton)sender;

            //Perform select action
            CurrentEntity = selectedButton.Entity;
            OnChange(EventArgs.Empty);
        }
    }
}
