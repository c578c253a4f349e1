/*
 * On-screen stove panel with two ingredient slots, one fuel slot, one result slot, labels and an
 * exit button. The constructor lays these out and schedules Activity. Once Stove is set, Activity
 * copies the stove's ingredients, fuel energy and product into the slots every frame. Touches move
 * items between the shared Inventory and the stove. UpdateStove pushes the whole stove state into
 * the slots at once, and Clean empties the ingredient and result slots on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CocosSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;

namespace Fenvivel.Entities.UI
{
    [Serializable]
    public class StoveUI
    {
        [NonSerialized]
        private CCNode node;
        /// <summary>
        /// Created on first read, so Node is never null, even when the field comes back empty after
        /// deserialization.
        /// </summary>
        public CCNode Node
        {
            get
            {
                if (node == null) node = new CCNode();
                return node;
            }
        }

        [NonSerialized]
        private CCNode craftingNode;
        [NonSerialized]
        private List<CraftingSlot> ingridientSlots;
        [NonSerialized]
        private List<CraftingSlot> fuelSlots;
        [NonSerialized]
        private List<CraftingSlot> resultSlots;

        /// <summary>
        /// Stays null until set within the assembly. Activity does nothing until then, while
        /// UpdateStove and touch placement expect it set.
        /// </summary>
        public Stove Stove { get; internal set; }
        [NonSerialized]
        private CCEventListenerTouchAllAtOnce touchListener;

        [NonSerialized]
        private CCDrawNode drawNode = new CCDrawNode();
        /// <summary>
        /// Filled in the order ingredients, fuel, result. The touch handler turns a slot's position
        /// in this list into its role: 0 and 1 ingredients, 2 fuel, 3 result.
        /// </summary>
        [NonSerialized]
        private List<CraftingSlot> allSlots;
        [NonSerialized]
        public Inventory Inventory;

        public StoveUI(Inventory inventory)
        {
            this.Inventory = inventory;
            Node.PositionX = 50;
            Node.PositionY = 50;

            drawNode.DrawRect(
                new CCRect(-50, -10, 525, 200),
                new CCColor4B(40, 40, 40, 160), 1, new CCColor4B(255, 255, 255, 255));
            Node.AddChild(drawNode);

            craftingNode = new CCNode();
            Node.AddChild(craftingNode);

            ingridientSlots = new List<CraftingSlot>();
            fuelSlots = new List<CraftingSlot>();
            resultSlots = new List<CraftingSlot>();

            CCLabel plusLabel;
            var x = -30;
            var y = 80;
            // Places the two ingredient slots 110 apart, at x = -30 and x = 80, with a plus sign
            // after the first only, at x = 56. The loop leaves x at 190 for the result slot.
            for (int i = 0; i < 2; i++)
            {
                var slot = new CraftingSlot();
                slot.X = x;
                slot.Y = y;
                slot.Draw();
                craftingNode.AddChild(slot.Node);
                ingridientSlots.Add(slot);
                if (i < 1)
                {
                    plusLabel = MC.Curr.GetLabel("+", 50, "CloisterBlack");
                    plusLabel.IsAntialiased = true;
                    plusLabel.PositionX = x + 64 + 22;
                    plusLabel.PositionY = y + 32;
                    craftingNode.AddChild(plusLabel, 101);
                }
                x += 110;
            }

            // The fuel slot sits below the ingredients, at (25, 6) given y = 80.
            var fuelSlot = new CraftingSlot();
            fuelSlot.X = 25;
            fuelSlot.Y = y - 74;
            fuelSlot.Draw();
            craftingNode.AddChild(fuelSlot.Node);
            fuelSlots.Add(fuelSlot);
            
            var resultSlot = new CraftingSlot();
            resultSlot.X = x;
            resultSlot.Y = y;
            resultSlot.Draw();
            craftingNode.AddChild(resultSlot.Node);
            resultSlots.Add(resultSlot);

            allSlots = new List<CraftingSlot>();
            allSlots.AddRange(ingridientSlots);
            allSlots.AddRange(fuelSlots);
            allSlots.AddRange(resultSlots);

            // Everything in craftingNode is shifted 100 to the right, and the touch hit test adds
            // this offset back.
            craftingNode.PositionX = 100;
            plusLabel = MC.Curr.GetLabel("=", 50, "CloisterBlack");
            plusLabel.IsAntialiased = true;
            plusLabel.PositionX = 164;
            plusLabel.PositionY = y + 32;
            craftingNode.AddChild(plusLabel, 101);
            
            var infoLabel = MC.Curr.GetLabel("把物品放置于原料栏，煤放入燃料栏", 23, "CloisterBlack");
            infoLabel.IsAntialiased = true;
            infoLabel.HorizontalAlignment = CCTextAlignment.Center;
            infoLabel.PositionX = 110;
            infoLabel.PositionY = y + 96;
            craftingNode.AddChild(infoLabel, 101);


            var exitButton = new Button("返回", 100, 48, 22, true);
            exitButton.Click += new ClickEventHandler(ExitButton_Click);
            exitButton.Node.Position = new CCPoint(-20, 5);
            Node.AddChild(exitButton.Node);
            // Touch handling and the per-frame Activity are wired last, after every slot list
            // exists, since both read them.
            touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            Node.AddEventListener(touchListener);
            Node.Schedule(Activity);
        }

        private void Activity(float seconds)
        {
            if (Stove == null) return;

            // Only occupied slots are synced here; filling an empty slot from the stove is left to
            // UpdateStove.
            foreach (var slot in ingridientSlots)
            {
                if (slot.InventoryItem == null || slot.InventoryItem.Entity == null) continue;
                int index = ingridientSlots.IndexOf(slot);
                // The stove has cleared this ingredient, so the slot is emptied and its bar reset.
                if (Stove.Ingridients[index] == null)
                {
                    slot.InventoryItem = null;
                    slot.IsSelected = false;
                    slot.GreenBar = 0;
                    slot.Draw();
                }
                else
                {
                    // Progress is the stove item's current energy over the energy at which the
                    // slot's item transforms, so halfway shows 0.5.
                    float energyLevel = Stove.Ingridients[index].Entity.Energy / slot.InventoryItem.Entity.TransformEnergyLevel;
                    slot.InventoryItem = Stove.Ingridients[index];
                    slot.GreenBar = energyLevel;
                    slot.ShowCount = true;
                    slot.Draw();
                }
            }

            // Expects the fuel slot to hold an item whenever the stove has fuel, as set by a fuel
            // touch or by UpdateStove. The bar is energy left against the total at the last
            // refuel.
            if (Stove.FuelItem != null)
            {
                float energyLevel = Stove.Energy / Stove.MaxEnergy;
                float fuelUnitsLeft = (Stove.Energy / fuelSlots[0].InventoryItem.Entity.InitialEnergy);
                // Rounding up keeps a partly burned unit in the count: 1.5 units left shows 2.
                int count = (int) Math.Ceiling(fuelUnitsLeft);
                fuelSlots[0].ShowCount = true;
                fuelSlots[0].InventoryItem.Count = count;
                fuelSlots[0].GreenBar = energyLevel;
                fuelSlots[0].Draw();
            }
            // With no fuel the slot is cleared and drawn with the CoalIngot type.
            if (Stove.FuelItem == null)
            {
                fuelSlots[0].InventoryItem = null;
                fuelSlots[0].DrawWithEntity(typeof(CoalIngot));
            }

            // A finished product is shown but not taken here; it leaves the stove only when the
            // result slot is tapped.
            if (Stove.Product != null)
            {
                resultSlots[0].InventoryItem = Stove.Product;
                resultSlots[0].ShowCount = true;
                resultSlots[0].Draw();
            }
        }

        internal void Clean()
        {
            // Works on screen slots only. The stove's own ingredients, fuel and product are left
            // as they are, and the fuel slot is untouched.
            foreach (var slot in ingridientSlots)
            {
                if (slot.InventoryItem == null || slot.InventoryItem.Entity == null) continue;
                slot.Node.RemoveAllChildren(true);
                slot.InventoryItem = null;
                slot.IsSelected = false;
                slot.Draw();
            }

            foreach (var slot in resultSlots)
            {
                if (slot.InventoryItem == null) continue;
                Node.RemoveChild(slot.Node, true);
                slot.Node.RemoveAllChildren(true);
                slot.InventoryItem = null;
                slot.IsSelected = false;
                slot.Draw();
            }
        }

        private void ExitButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible == true)
            {
                // Hiding the panel also resets the inventory's used timeout to 0.
                MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                Node.Visible = false;
            }
        }

        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                if (Node.Visible == false) return;
                // Nothing happens unless the panel is visible and an inventory item is selected,
                // so even collecting the result needs a selected item. Only the first touch is
                // tested.
                if (touches.Count > 0 && this.Inventory.CurrentItem != null)
                {
                    CCTouch touch = touches[0];
                    CCRect rect;
                    foreach (var slot in allSlots)
                    {
                        // Slot bounds are local, so the slot, craftingNode and panel world offsets
                        // are added before comparing with the touch location.
                        rect = slot.BoundingBox;
                        rect.Origin += slot.Node.Position;
                        rect.Origin += craftingNode.Position;
                        rect.Origin += this.Node.PositionWorldspace;

                        if (rect.ContainsPoint(touch.Location))
                        {
                            if (this.Inventory.CurrentItem == null) { break; }

                            int index = allSlots.IndexOf(slot);
                            // An occupied ingredient slot tapped with the same item type takes one
                            // more unit from the inventory into the stove ingredient and stops. A
                            // CraftingTool is never placed (see below).
                            if (index < 2 && slot.InventoryItem != null && this.Inventory.CurrentItem.ItemType == slot.InventoryItem.ItemType) //Ingridients slot
                            {
                                this.Inventory.RemoveItem(this.Inventory.CurrentItem.Entity, 1);
                                Stove.Ingridients[index].Count += 1;
                                slot.IsSelected = true;
                                slot.ShowCount = true;
                                slot.Draw();
                                break;
                            }

                            //Check currently selected items
                            if (!(this.Inventory.CurrentItem.Entity is CraftingTool) && ((this.Inventory.CurrentItem.Count - CountCurrentlyUsedItem(this.Inventory.CurrentItem)) > 0))
                            {
                                // Replacing an ingredient gives one unit of the old item back to
                                // the inventory. It then takes one of the selected item and stores
                                // a one-unit copy in the stove.
                                if (index < 2)
                                {
                                    if (slot.InventoryItem != null && slot.InventoryItem.Entity != null)
                                        this.Inventory.AddItem(slot.InventoryItem.Entity, 1, -1, true);
                                    this.Inventory.RemoveItem(this.Inventory.CurrentItem.Entity, 1);
                                    Stove.Ingridients[index] = this.Inventory.CurrentItem.Clone();
                                    Stove.Ingridients[index].Count = 1;
                                    slot.InventoryItem = Stove.Ingridients[index];
                                    slot.IsSelected = true;
                                    slot.Draw();
                                }
                                else if (index == 2)
                                {
                                    // Fuel without positive energy is refused. Adding to an
                                    // existing fuel item only raises its count, whatever the type
                                    // of the new item.
                                    if (this.Inventory.CurrentItem == null || this.Inventory.CurrentItem.Entity.Energy <= 0) break;
                                    if (Stove.FuelItem != null)
                                    {
                                        slot.InventoryItem = Stove.FuelItem;
                                        slot.InventoryItem.Count++;
                                    }
                                    else
                                    {
                                        slot.InventoryItem = this.Inventory.CurrentItem.Clone();
                                        slot.InventoryItem.Count = 1;
                                        Stove.FuelItem = slot.InventoryItem;
                                    }

                                    // MaxEnergy is reset to the new total so the fuel bar refills:
                                    // 40 left plus a 100-energy item gives 140 of 140.
                                    Stove.Energy+= this.Inventory.CurrentItem.Entity.Energy;
                                    Stove.MaxEnergy = Stove.Energy;

                                    this.Inventory.RemoveItem(this.Inventory.CurrentItem.Entity, 1);
                                    slot.IsSelected = true;
                                    slot.Draw();
                                }
                            }

                            // Tapping the result slot moves the whole product stack into the
                            // inventory, clears the stove's product and selects the new inventory
                            // entry.
                            if (index == 3 && slot.InventoryItem != null && slot.InventoryItem.Count > 0)
                            {
                                InventoryItem item = this.Inventory.AddItem(slot.InventoryItem.Entity, slot.InventoryItem.Count, autoSelect: true);
                                Stove.Product = null;
                                slot.InventoryItem = null;
                                slot.IsSelected = false;
                                slot.Draw();

                                item.UpdateLabel();
                                this.Inventory.SelectItem(item, false);
                                // Scrolls the inventory strip to the collected item: index 5 gives
                                // (-2 * 100 - 25) - 120 = -345.
                                this.Inventory.ItemsNode.PositionX = ((-item.Index+3) * 100 -25) -120;
                                this.Inventory.UpdateInventory();
                            }

                            // Only the first slot under the touch is handled.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during the touch is logged rather than passed back to the event
                // dispatch.
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Counts ingredient slots holding the same item type, not units. The placement check uses
        /// this: 2 held with one slot of that type leaves 1, so one more can go in.
        /// </summary>
        private int CountCurrentlyUsedItem(InventoryItem currentItem)
        {
            var usedCounter = 0;
            foreach (var slot in ingridientSlots)
            {
                if (slot.InventoryItem != null && slot.InventoryItem.ItemType == currentItem.ItemType)
                    usedCounter++;
            }
            return usedCounter;
        }

        internal void UpdateStove()
        {
            // Copies the stove's state into the slots by position. A null ingredient leaves its
            // slot unchanged, while the fuel and result slots are always overwritten, even with
            // null.
            for (int i = 0; i < Stove.Ingridients.Count; i++)
            {
                var item = Stove.Ingridients[i];
                if (item == null) continue;
                this.ingridientSlots[i].InventoryItem = item;
                this.ingridientSlots[i].Draw();
            }
            this.fuelSlots[0].InventoryItem = Stove.FuelItem;
            this.fuelSlots[0].DrawWithEntity(typeof(CoalIngot));
            this.resultSlots[0].InventoryItem = Stove.Product;
            this.resultSlots[0].Draw();
        }
    }
}
