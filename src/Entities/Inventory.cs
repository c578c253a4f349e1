/*
 * Keeps a list of stacked inventory entries for a game entity. When ShowInv is set, it also draws
 * them as a horizontal strip of slots 100 units apart that can be touched, scrolled and selected.
 * AddItem, RemoveItem and SelectItem change the list but only queue a refresh through
 * UpdateInventory(reload, recreate). The scheduled Activity tick then runs the rebuild through
 * UpdateInventory(float), leaving more than a second between rebuilds. Initialize must run after
 * Items is filled, because it creates the listener, entry nodes and schedule. Scene nodes are not
 * serialized; entries store a type-name string so missing entities can be recreated by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CocosSharp;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Entities.GameEntities.Tools;
using Fenvivel.Entities.UI;
using Fenvivel.Utils;

namespace Fenvivel.Entities
{
    [Serializable]
    public class Inventory
    {
        /// <summary>
        /// Gates every UI step: when false, ItemsNode, the caption label and the touch listener are
        /// never created, so those members stay null and only the item data is kept.
        /// </summary>
        public bool ShowInv = false;
        [NonSerialized]
        CCNode node;
        /// <summary>
        /// Created lazily, so a node exists again after deserialization, where the non-serialized
        /// field comes back null.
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
        [NonSerialized]
        CCEventListenerTouchAllAtOnce touchListener;
        [NonSerialized]
        CCLabel lblItemCaption;
        [NonSerialized]
        public CCNode ItemsNode;

        /// <summary>
        /// Found by scanning for the first entry with IsSelected, and null when none is. SelectItem
        /// clears every other flag first, so through it at most one entry is selected.
        /// </summary>
        public InventoryItem CurrentItem
        {
            get
            {
                return Items.FirstOrDefault(x => x.IsSelected);
            }
        }

        /// <summary>
        /// Counts down in Activity and hides the caption once when it first drops below zero; after
        /// that it stays negative and nothing more happens.
        /// </summary>
        float fadeOutTimer = 5.0f;
        /// <summary>
        /// Horizontal scroll step per frame, applied and damped by ScrollInventory.
        /// </summary>
        float scrollSpeed = 0;
        /// <summary>
        /// Slot index of the last selected entry; reset to -1 whenever a stack is emptied and
        /// removed.
        /// </summary>
        int CurrentlySelectedIndex = -1;

        public GameEntity Owner;

        /// <summary>
        /// Accumulates the seconds passed to Activity.
        /// </summary>
        public float UsedInventoryTimeout = 0;

        public CraftingUI CraftingUI;
        public StoveUI StoveUI;

        public List<InventoryItem> Items;

        public Inventory(GameEntity owner)
        {
            Owner = owner;
            Items = new List<InventoryItem>();
        }

        /// <summary>
        /// ItemsNode must exist before entries initialize and before the schedule starts. With two
        /// or more items, the entry at index 1 is selected without the double-select use/drop
        /// behaviour.
        /// </summary>
        public void Initialize()
        {
            if (ShowInv)
            {
                Node.Scale = 0.5f;

                lblItemCaption = MC.Curr.GetLabel("", 30, "CloisterBlack");
                lblItemCaption.IsAntialiased = true;

                touchListener = new CCEventListenerTouchAllAtOnce();
                touchListener.OnTouchesBegan = HandleTouchesBegan;
                touchListener.OnTouchesMoved = HandleTouchesMoved;

                Node.AddEventListener(touchListener);

                ItemsNode = new CCNode();

                // Uses the field directly; the Node getter above has already created it.
                node.AddChild(ItemsNode);
            }

            foreach (InventoryItem i in Items)
                i.Initialize();

            if (ShowInv == true)
            {
                ShowInventory();
                // Activity runs every frame from here on, which is what applies the queued
                // refreshes.
                Node.Schedule(Activity);
                if (Items.Count > 1)
                    SelectItem(Items[1], false);
            }
        }

        /// <summary>
        /// Places the crafting panel 274 units below the strip and keeps it hidden until
        /// ToggleCraftingMenu shows it.
        /// </summary>
        void CreateCraftingMenu()
        {
            if (ShowInv == true)
            {
                CraftingUI = new CraftingUI(this);
                CraftingUI.Node.PositionY -= 274;
                Node.AddChild(CraftingUI.Node);
                CraftingUI.Node.Visible = false;
            }
        }

        /// <summary>
        /// Same layout as the crafting panel; it stays hidden until ShowStoveMenu binds a stove to
        /// it.
        /// </summary>
        void CreateStoveMenu()
        {
            if (ShowInv == true)
            {
                StoveUI = new StoveUI(this);
                StoveUI.Node.PositionY -= 274;
                Node.AddChild(StoveUI.Node);
                StoveUI.Node.Visible = false;
            }
        }

        public void ShowInventory()
        {
            if (ShowInv == true)
            {
                Node.Visible = true;
                ItemsNode.PositionY = 0;
                ItemsNode.Visible = true;
            }
        }

        /// <summary>
        /// Only slides the strip 150 units down; nodes stay visible, and ShowInventory moves it
        /// back to 0.
        /// </summary>
        public void HideInventory()
        {
            if (ShowInv == true)
                ItemsNode.PositionY = -150;
        }


        void HandleTouchesMoved(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Exceptions are logged here so a failing frame is reported instead of escaping into the
        /// scheduler.
        /// </summary>
        void Activity(float seconds)
        {
            try
            {
                UpdateInventory(seconds);
                UsedInventoryTimeout += seconds;

                if (fadeOutTimer > 0)
                {
                    fadeOutTimer -= seconds;

                    if (fadeOutTimer < 0)
                        FadeoutCaption();
                }

                ScrollInventory();
                DetermineVisibleItems();
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Leftward steps apply only while the strip is right of -(Count-3)*100, and rightward
        /// steps only while it is left of 0. With 5 items the limit is 200, so the strip can reach
        /// x = -200 and show the last three slots. Speed shrinks by 10% per frame, e.g. 10, 9, 8.1.
        /// </summary>
        void ScrollInventory()
        {
            if (Math.Abs(scrollSpeed) > 0)
            {
                float scrollLimit = (Items.Count - 3) * 100;

                if (ItemsNode.PositionX > -scrollLimit && scrollSpeed < 0)
                    ItemsNode.PositionX += scrollSpeed;
                else if (ItemsNode.PositionX < 0 && scrollSpeed > 0)
                    ItemsNode.PositionX += scrollSpeed;

                scrollSpeed *= 0.9f;
            }
        }

        /// <summary>
        /// An entry is hidden when its local slot x plus the strip's world x exceeds 480. With the
        /// strip at world x 0, slots at 0 to 400 show and the one at 500 is hidden.
        /// </summary>
        void DetermineVisibleItems()
        {
            if (ShowInv == true)
            {
                foreach (InventoryItem inItem in Items)
                {
                    if (inItem != null && inItem.Entity != null)
                    {
                        if (inItem.Entity.Node.PositionX + ItemsNode.PositionWorldspace.X > 480)
                        {
                            inItem.Node.Visible = false;
                            inItem.Entity.Node.Visible = false;
                        }
                        else
                        {
                            inItem.Node.Visible = true;
                            inItem.Entity.Node.Visible = true;
                        }
                    }
                }
            }
        }

        void FadeoutCaption()
        {
            if (ShowInv == true && lblItemCaption != null)
                lblItemCaption.Visible = false;
        }

        /// <summary>
        /// Touching an already selected entry with dropIfDoubleSelect set uses it if its entity can
        /// be used, taking one off the stack first; otherwise one is dropped into the world. Either
        /// way the entry then becomes the only selected one and a recreate is queued.
        /// </summary>
        internal void SelectItem(InventoryItem item, bool dropIfDoubleSelect = true)
        {
            if (ShowInv == true)
            {
                if (dropIfDoubleSelect && item.IsSelected)
                {
                    if (item.Entity.CanUse)
                    {
                        RemoveItem(item.Entity, 1);
                        item.Entity.Use(MC.Curr.World.GameCursor);
                    }
                    else
                        DropItem(item);
                }
            }

            // Index comes from the last rebuild, so it reflects slot order as last laid out.
            CurrentlySelectedIndex = item.Index;

            UnselectAll();
            item.IsSelected = true;

            UpdateInventory(false, true);

            if (ShowInv == true)
                ShowInventory();
        }

        /// <summary>
        /// Takes one from the stack, then builds a new entity from the stored type name by
        /// reflection instead of handing out item.Entity, which remains the inventory's display
        /// entity. The new one is re-initialized, put into its dropped state and added to the world
        /// at the owner's location.
        /// </summary>
        void DropItem(InventoryItem item)
        {
            RemoveItem(item.Entity, 1);

            var handle = Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, item.ItemType);
            GameEntity ent = (GameEntity)handle.Unwrap();
            ent.IsInitialized = false;
            ent.Initialize();
            ent.Drop();

            int x = Owner.LocationX;
            int y = Owner.LocationY;

            if (ShowInv == true)
                MC.Curr.PlaySound("attaching", 0.7f);

            MC.Curr.World.AddEntity(ent, x, y, false, true);
        }

        /// <summary>
        /// Every touch is tested against every entry's draw-node bounds in world space. Two touches
        /// on one entry therefore select it twice, and the second triggers the double-select
        /// action.
        /// </summary>
        void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                foreach (CCTouch touch in touches)
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        InventoryItem item = Items[i];
                        if (item.DrawNode.BoundingBoxTransformedToWorld.ContainsPoint(touch.Location.X, touch.Location.Y))
                        {
                            SelectItem(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Needs CreateCraftingMenu to have run first; the panel is cleared each time it becomes
        /// visible.
        /// </summary>
        void ToggleCraftingMenu()
        {
            if (ShowInv == true)
            {
                CraftingUI.Node.Visible = !CraftingUI.Node.Visible;

                if (CraftingUI.Node.Visible)
                    CraftingUI.Clean();
            }
        }

        /// <summary>
        /// Binds the panel to the given stove, clears it and refreshes it from that stove; needs
        /// CreateStoveMenu to have run first.
        /// </summary>
        public void ShowStoveMenu(Stove stove)
        {
            if (ShowInv == true)
            {
                StoveUI.Node.Visible = true;
                StoveUI.Stove = stove;

                if (StoveUI.Node.Visible)
                    StoveUI.Clean();

                StoveUI.UpdateStove();
            }
        }

        void UnselectAll()
        {
            foreach (InventoryItem i in Items)
                i.IsSelected = false;
        }

        /// <summary>
        /// A count of 0 is treated as 1. Items stack by their runtime type name unless canStack is
        /// false. In that case a separate entry is added, and later lookups by type always hit the
        /// first one. With autoSelect the stack added to becomes the selected one.
        /// </summary>
        public InventoryItem AddItem(GameEntity item, int count = 1, int index = -1, bool canStack = true, bool autoSelect = false)
        {
            if (count == 0)
                count = 1;

            // Stacks match on the exact runtime type name, so a subclass gets its own stack,
            // unlike GetItem and HasItem, which accept derived types.
            InventoryItem current = Items.FirstOrDefault(x => x.ItemType == item.GetType().ToString());
            if (current != null & canStack == true)
            {
                current.Count += count;

                if (ShowInv == true)
                    current.UpdateLabel();
            }
            else
            {
                current = new InventoryItem();
                current.Entity = item;
                current.ItemType = item.GetType().ToString();
                current.Count = count;

                // Inserting at an index shifts later entries, and slot positions follow list order
                // at the next rebuild.
                if (index > -1)
                    Items.Insert(index, current);
                else
                    Items.Add(current);
            }

            if (ShowInv == true)
            {
                UpdateInventory(false, true);
                ShowInventory();
            }

            if (autoSelect)
                SelectItem(current, false);

            return current;
        }

        /// <summary>
        /// Returns the first entity whose type is the given type or derives from it, or null. With
        /// isSelected, only entries whose entity's own IsSelected flag is set are considered, not
        /// the entry's flag.
        /// </summary>
        public GameEntity GetItem(Type type, bool isSelected = false)
        {
            GameEntity current = null;
            foreach (InventoryItem item in Items)
            {
                if (!isSelected || item.Entity.IsSelected)
                {
                    if (type.IsAssignableFrom(item.Entity.GetType()))
                    {
                        current = item.Entity;
                        break;
                    }
                }
            }
            return current;
        }

        /// <summary>
        /// Subtracts from the first entry with the same type name and, with isSelected, a selected
        /// entity. At zero or below the entry leaves the list and Count is clamped to 0. For
        /// example, a stack of 3 minus 5 is removed and returns 0. A missing stack also returns 0.
        /// </summary>
        public int RemoveItem(GameEntity item, int count = 1, bool isSelected = false)
        {
            InventoryItem current = Items.FirstOrDefault(x => (x.ItemType == item.GetType().ToString() && (!isSelected || x.Entity.IsSelected)));
            if (current != null)
            {
                current.Count -= count;

                if (current.Count <= 0)
                {
                    Items.Remove(current);
                    CurrentlySelectedIndex = -1;
                    UpdateInventory(true, true);
                    current.Count = 0;
                }

                if (ShowInv == true)
                    current.UpdateLabel();
            }

            UpdateInventory(false, true);

            if (current == null)
                return 0;

            return current.Count;
        }

        /// <summary>
        /// Only tools act. When Use reports the tool worn out, a larger stack refills the same
        /// entity to full uses to represent the next tool, while the last one is removed from the
        /// world; in both cases one is taken off the stack.
        /// </summary>
        public void UseCurrentItem()
        {
            InventoryItem current = CurrentItem;

            if (current != null && current.Entity != null && current.Entity is Tool)
            {
                Tool currTool = (Tool)current.Entity;
                bool toRemove = currTool.Use();

                if (toRemove == true)
                {
                    if (current.Count > 1)
                        currTool.CurrentNumberOfUses = currTool.MaxNumberOfUses;
                    else
                        MC.Curr.World.RemoveEntity(currTool);
                    RemoveItem(current.Entity, 1);
                }

                UpdateInventory(false, true);
            }
        }

        /// <summary>
        /// Starts above 1 so the first queued refresh runs on the very next tick.
        /// </summary>
        float updateInventoryTimer = 2;

        /// <summary>
        /// A queued rebuild runs only once more than a second has passed since the previous one.
        /// After a rebuild, a request made 0.3 s later waits until the timer passes 1.
        /// </summary>
        public void UpdateInventory(float seconds)
        {
            updateInventoryTimer += seconds;

            if (updateInventory == true && updateInventoryTimer > 1)
            {
                updateInventoryTimer = 0;
                updateInventory = false;
                UpdateInventory();
            }
        }

        /// <summary>
        /// Set by UpdateInventory(bool, bool) and consumed by the parameterless rebuild.
        /// </summary>
        bool updateInventory = false;
        bool reloadInventory = false;
        bool recreateInventory = false;

        /// <summary>
        /// Only queues work. Each call overwrites the flags of earlier calls, so a later call with
        /// recreate false replaces an earlier recreate request that has not run yet.
        /// </summary>
        public void UpdateInventory(bool reload = false, bool recreate = false)
        {
            reloadInventory = reload;
            recreateInventory = recreate;
            updateInventory = true;
        }

        /// <summary>
        /// Lays entries out left to right in list order. An entry is rebuilt only when its entity
        /// is missing, its node still sits at x 0, or a recreate was queued. A recreate first
        /// empties ItemsNode and adds a fresh caption label.
        /// </summary>
        public void UpdateInventory()
        {
            // The rebuild runs at once on the calling (frame) thread, which alone changes Items
            // and the scene nodes.
                {
                    try
                    {
                        if (ShowInv == true && recreateInventory == true)
                        {
                            ItemsNode.RemoveAllChildren();

                            lblItemCaption = MC.Curr.GetLabel("", 30, "CloisterBlack");
                            lblItemCaption.IsAntialiased = true;

                            ItemsNode.AddChild(lblItemCaption);
                        }

                        int itmPlus = 0;
                        int itmPlusY = 0;

                        int c = 0;
                        foreach (InventoryItem i in Items)
                        {
                            if (i.Entity == null || i.Entity.Node.PositionX == 0 || recreateInventory == true)
                            {
                                if (i.Count > 0)
                                {
                                    if (i.Entity != null && ShowInv == true)
                                        i.Entity.Node.RemoveAllChildren();

                                    // Entities absent after deserialization are recreated by
                                    // reflection from the stored type name.
                                    if (i.Entity == null)
                                    {
                                        var handle = Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, i.ItemType);
                                        i.Entity = (GameEntity)handle.Unwrap();
                                    }

                                    // c advances only inside the ShowInv branch, so Index counts
                                    // the slots placed in this pass.
                                    i.Index = c;

                                    i.Entity.IsInventoryItem = true;
                                    i.Entity.IsInitialized = false;
                                    i.Entity.Initialize();
                                    i.Entity.ApplyPhysics = false;

                                    // Sprites over 36 units in either dimension are centred and
                                    // shrunk to 0.8. Smaller ones are enlarged 1.7 times, so a
                                    // 32-wide sprite becomes about 54 wide.
                                    if (i.Entity.Sprite.ContentSize.Width > 36 || i.Entity.Sprite.ContentSize.Height > 36)
                                    {
                                        i.Entity.Sprite.AnchorPoint = new CCPoint(0.5f, 0.5f);
                                        i.Entity.Sprite.PositionX = 0;
                                        i.Entity.Sprite.PositionY = 0;
                                        i.Entity.Sprite.Scale = 0.8f;
                                    }
                                    else
                                    {
                                        i.Entity.Sprite.Scale = 1.7f;
                                    }

                                    if (ShowInv == true)
                                    {
                                        i.Node.RemoveAllChildren();
                                        i.Initialize();
                                        i.DrawNode.Clear();
                                        // The slot node sits at z 9999, under the entity node at
                                        // 99999. The count label is moved onto the entity node,
                                        // shifted 35 right and scaled by the inverse of the entity
                                        // scale so its size stays constant.
                                        ItemsNode.AddChild(i.Node, 9999);
                                        i.Node.PositionX = itmPlus;
                                        i.Node.PositionY = itmPlusY;
                                        i.UpdateLabel();
                                        ItemsNode.AddChild(i.Entity.Node, 99999);
                                        i.Entity.Node.PositionX = itmPlus;
                                        i.Entity.Node.PositionY = itmPlusY;
                                        i.ItmCountLabel.PositionX += 35;
                                        i.ItmCountLabel.Scale = 1f / i.Entity.Node.ScaleX;
                                        i.Entity.Node.AddChild(i.ItmCountLabel);

                                        if (i.Entity is Tool)
                                        {
                                            Tool toolEntity = (Tool)i.Entity;
                                            if (toolEntity.CurrentNumberOfUses < toolEntity.MaxNumberOfUses)
                                            {
                                                // The durability bar appears only for partly used
                                                // tools. Its width is the fraction of uses left
                                                // times 64, drawn from x -32. It turns red at 16 or
                                                // below: 2 of 10 uses gives 12.8 and is red, while 5
                                                // of 10 gives 32 and stays green.
                                                float barWidth = ((float)toolEntity.CurrentNumberOfUses / (float)toolEntity.MaxNumberOfUses) * 64;

                                                var color = new CCColor4B(0, 200, 0, 150);

                                                if (barWidth <= 16)
                                                    color = new CCColor4B(200, 0, 0, 150);

                                                i.DrawNode.DrawLine(new CCPoint(-32, -30), new CCPoint(barWidth - 32, -30), 2, color);
                                            }
                                        }

                                        // The next placed entry goes 100 units further right.
                                        itmPlus += 100;
                                        c++;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MC.Curr.LogException(ex);
                    }

                }
        }

        /// <summary>
        /// True only when a single entry of the given type or a subtype holds at least count;
        /// amounts in separate stacks are not added together.
        /// </summary>
        internal bool HasItem(Type type, int count)
        {
            foreach (InventoryItem item in Items)
            {
                if (type.IsAssignableFrom(item.Entity.GetType()) && item.Count >= count)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
