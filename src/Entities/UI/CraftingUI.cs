/*
 * Runs a crafting panel with three input slots, a result area, a Craft button and a paged recipe
 * browser. Touches on the panel put the inventory's current item into an input slot or clear it,
 * and each change calls CheckRecipe. CheckRecipe rebuilds one hidden result slot per recipe that
 * AvailableRecipes reports as met, and shows only the one at currentResultSlotIndex; the arrows
 * step through them. Crafting creates the product entity by reflection, adds it to Inventory,
 * deducts ingredients, empties input slots whose item ran out and calls CheckRecipe again.
 * craftingNode and recipesNode are swapped by the Recipes and Back buttons, so one mode shows at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CocosSharp;

using Fenvivel.Utils;
using System.Xml.Serialization;
using Fenvivel.Entities.GameEntities;

namespace Fenvivel.Entities.UI
{
    /// <summary>
    /// Only the fields without NonSerialized (the recipe paging values, the result index and the
    /// click timer) take part in serialization; every scene node and the Inventory reference are
    /// excluded.
    /// </summary>
    [Serializable]
    public class CraftingUI
    {
        [NonSerialized]
        CCNode node;

        /// <summary>
        /// Created on first access, so the constructor can use it at once, and it is never null
        /// even after deserialization skips the backing field.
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
        /// Holds the input slots, their labels, the arrows and the result slots; touches are
        /// ignored while it is hidden.
        /// </summary>
        [NonSerialized]
        CCNode craftingNode;

        /// <summary>
        /// Holds the recipe browser that DisplayRecipes rebuilds; it starts hidden and is shown by
        /// RecipesButton_Click.
        /// </summary>
        [NonSerialized]
        CCNode recipesNode;

        /// <summary>
        /// Always the three input slots built in the constructor; the same slot objects are reused
        /// and redrawn, never replaced.
        /// </summary>
        [NonSerialized]
        List<CraftingSlot> craftingSlots;

        /// <summary>
        /// One slot per currently met recipe, all drawn at the same spot; CheckRecipe replaces the
        /// list each time it runs.
        /// </summary>
        [NonSerialized]
        List<CraftingSlot> resultSlots;

        [NonSerialized]
        public Inventory Inventory;

        [NonSerialized]
        CCEventListenerTouchAllAtOnce touchListener;

        [NonSerialized]
        Button craftButton;

        [NonSerialized]
        ImageButton arrowLeft;

        [NonSerialized]
        ImageButton arrowRight;

        [NonSerialized]
        Button recipesButton;

        [NonSerialized]
        Button prevRecipesPage;

        [NonSerialized]
        Button nextRecipesPage;

        [NonSerialized]
        AvailableRecipes recipes;

        /// <summary>
        /// Order matters: recipesNode must exist before DisplayRecipes clears it, and both slot
        /// lists must exist before DetermineArrowsVisibility reads resultSlots.Count. drawNode
        /// already exists here because field initializers run before the constructor body.
        /// </summary>
        public CraftingUI(Inventory inventory)
        {
            recipes = new AvailableRecipes();
            this.Inventory = inventory;

            this.Node.PositionX = 50;
            this.Node.PositionY = 50;

            // With Node at (50, 50), the frame spans x -50 to 475 and y -10 to 190 in panel space,
            // enclosing every control placed below.
            drawNode.DrawRect(new CCRect(-50, -10, 525, 200), new CCColor4B(40, 40, 40, 160), 1, new CCColor4B(255, 255, 255, 255));
            this.Node.AddChild(drawNode, 0);

            craftingNode = new CCNode();
            this.Node.AddChild(craftingNode, 0);

            recipesNode = new CCNode();
            recipesNode.Visible = false;
            DisplayRecipes();
            this.Node.AddChild(recipesNode, 0);

            craftingSlots = new List<CraftingSlot>();
            resultSlots = new List<CraftingSlot>();

            // Input slots land at x 0, 110 and 220 on y 80; after the loop startX is 330.
            int startX = 0;
            int startY = 80;
            int slotSpace = 110;                       
            for (int i = 0; i < 3; i++)
            {
                var slot = new CraftingSlot();
                slot.X = startX;
                slot.Y = startY;
                slot.Draw(2f, 2f);
                craftingNode.AddChild(slot.Node, 0);
                craftingSlots.Add(slot);

                // A "+" goes only after the first two slots, at startX + 86, i.e. x 86 and 196.
                if (i != 2)
                {
                    var label2 = MC.Curr.GetLabel("+", 50, "CloisterBlack");
                    label2.IsAntialiased = true;
                    label2.PositionX = startX + 64 + 22;
                    label2.PositionY = startY + 32;
                    craftingNode.AddChild(label2, 101);
                }

                startX += slotSpace;
            }            

            // Uses startX after the loop, so the "=" sits at 330 - 22 = 308, left of the result
            // slot at x 355.
            var label = MC.Curr.GetLabel("=", 50, "CloisterBlack");            
            label.IsAntialiased = true; 
            label.PositionX = startX - 22;
            label.PositionY = startY + 32;
            craftingNode.AddChild(label, 101);            

            // The hint tells the player to tap an item in the inventory and then tap a crafting
            // slot; its y is 80 + 64 + 32 - 10 = 166.
            var label1 = MC.Curr.GetLabel("点击目录中的物品然后轻敲手工栏", 19, "CloisterBlack");            
            label1.IsAntialiased = true; 
            label1.HorizontalAlignment = CCTextAlignment.Center;
            label1.PositionX = 210;
            label1.PositionY = startY + 64 + 32 - 10;
            craftingNode.AddChild(label1, 101);

            // The Back button leaves recipe mode, or hides the whole panel when already in
            // crafting mode.
            var exitButton = new Button("返回", 100, 48);            
            exitButton.Click += ExitButton_Click;            
            exitButton.Node.Position = new CCPoint(0, 0);

            this.Node.AddChild(exitButton.Node, 0);

            // Stays hidden until CheckRecipe finds at least one met recipe.
            craftButton = new Button("Craft", 100, 48);
            craftButton.Click += CraftButton_Click;
            craftButton.Node.Position = new CCPoint(170, 0);
            craftButton.Node.Visible = false;
            this.Node.AddChild(craftButton.Node, 0);
                        
            recipesButton = new Button("Recipes", 100, 48);
            recipesButton.Click += RecipesButton_Click;
            recipesButton.Node.Position = new CCPoint(290, 0);
            this.Node.AddChild(recipesButton.Node, 0);

            // The page buttons are shown only in recipe mode, where the Craft and Recipes buttons
            // they overlap are hidden; DetermineVisibleRecipeButtons decides which appear.
            nextRecipesPage = new Button("下一页", 140, 48);
            nextRecipesPage.Click += NextRecipesPage_Click;
            nextRecipesPage.Node.Position = new CCPoint(300, 0);
            nextRecipesPage.Node.Visible = false;
            this.Node.AddChild(nextRecipesPage.Node, 0);

            prevRecipesPage = new Button("上一页", 140, 48);
            prevRecipesPage.Click += PrevRecipesPage_Click;
            prevRecipesPage.Node.Position = new CCPoint(150, 0);
            prevRecipesPage.Node.Visible = false;
            this.Node.AddChild(prevRecipesPage.Node, 0);

            //left arrow
            arrowLeft = new ImageButton("next-prev-arrow.png", 15, 65, false, true);          
            // The arrows flank the result slot at x 355: the left one at 325, the right one at
            // 434.
            arrowLeft.Node.PositionX = 325;
            arrowLeft.Node.PositionY = startY;
            arrowLeft.Click += ArrowLeft_Click;            
            craftingNode.AddChild(arrowLeft.Node, 0);

            //right arrow
            arrowRight = new ImageButton("next-prev-arrow.png", 15, 65, false, false);            
            arrowRight.Node.PositionX = 325 + 109;
            arrowRight.Node.PositionY = startY;
            arrowRight.Click += ArrowRight_Click;            
            craftingNode.AddChild(arrowRight.Node, 0);            

            // resultSlots is empty here, so both arrows start hidden.
            DetermineArrowsVisibility();

            // Every touch on the panel is routed to HandleTouchesBegan, which places or clears
            // input items.
            touchListener = new CCEventListenerTouchAllAtOnce();
            touchListener.OnTouchesBegan = HandleTouchesBegan;
            this.Node.AddEventListener(touchListener);

            // Runs Activity each frame to advance the click timer.
            Node.Schedule(Activity);
        }

        /// <summary>
        /// Seconds since the Recipes button was last clicked; it is reset to 0 there and grows in
        /// Activity.
        /// </summary>
        private float recipeButtonClickedTimer = 0;
        void Activity(float seconds)
        {
            recipeButtonClickedTimer += seconds;
        }       

        private void PrevRecipesPage_Click(object sender, EventArgs e)
        {
            // Acts only while the panel holding the button is visible; it steps back one page
            // unless already on the first, e.g. index 8 becomes 0 and index 0 stays 0.
            if (((Button)sender).Node.Parent.Visible)
            {
                if (firstRecipeIndex - recipesPerPage >= 0)
                    firstRecipeIndex -= recipesPerPage;
                DetermineVisibleRecipeButtons();
                DisplayRecipes();
            }
        }

        /// <summary>
        /// Previous shows when a full page lies before the current one; Next shows when recipes
        /// remain after it, e.g. with 20 recipes and index 16, 16 + 8 &lt; 20 fails and Next hides.
        /// </summary>
        private void DetermineVisibleRecipeButtons()
        {
            if (firstRecipeIndex - recipesPerPage >= 0)
                prevRecipesPage.Node.Visible = true;
            else
                prevRecipesPage.Node.Visible = false;

            if (firstRecipeIndex + recipesPerPage < recipes.recipeList.Count)
            {
                nextRecipesPage.Node.Visible = true;
            }
            else
            {
                nextRecipesPage.Node.Visible = false;
            }
        }

        private void NextRecipesPage_Click(object sender, EventArgs e)
        {
            // A Next click within one second of opening the browser is ignored because of the
            // timer check.
            if (((Button)sender).Node.Parent.Visible && recipeButtonClickedTimer > 1)
            {
                if (firstRecipeIndex + recipesPerPage < recipes.recipeList.Count)
                    firstRecipeIndex += recipesPerPage;
                DetermineVisibleRecipeButtons();
                DisplayRecipes();
            }
        }               

        /// <summary>
        /// firstRecipeIndex only moves by recipesPerPage or is reset to 0, so it is always a
        /// multiple of 8.
        /// </summary>
        int recipesPerPage = 8;
        int firstRecipeIndex = 0;
        /// <summary>
        /// Rebuilds the browser from scratch with two recipes per row, each drawn as its ingredient
        /// slots, then the product slot.
        /// </summary>
        private void DisplayRecipes()
        {
            recipesNode.RemoveAllChildren();

            int xIncreaseStep = 52;
            int yIncreaseStep = 31;
            int startX = 0;
            int startY = 150;
          
            int j = 0; 
            // Math.Min stops the last page short, e.g. with 20 recipes the third page shows
            // indexes 16 to 19.
            for (int i = firstRecipeIndex; i < Math.Min(firstRecipeIndex + recipesPerPage, recipes.recipeList.Count); i++)
            {
                var recipe = recipes.recipeList[i];

                int k = 0;
                // Each ingredient advances startX by 52; a "+" follows every ingredient but the
                // last, which gets "=" instead, both drawn at startX - 12.
                foreach (var ingridient in recipe.Ingridients)
                {
                    var productInventoryItem = new InventoryItem();
                    productInventoryItem.ItemType = ingridient.EntityType.ToString();
                    var recipeSlot = new CraftingSlot();

                    recipeSlot.InventoryItem = productInventoryItem;
                    recipeSlot.IsSelected = false;                    
                    recipeSlot.X = startX;
                    recipeSlot.Y = startY;
                    recipeSlot.ShowCount = false;
                    recipeSlot.InventoryItem.Count = ingridient.Count;
                    recipeSlot.Draw(0.8f, 1f);
                    recipeSlot.Recipe = recipe;
                    recipesNode.AddChild(recipeSlot.Node, 999999);

                    startX += xIncreaseStep;

                    CCLabel label2;
                    if (k < recipe.Ingridients.Count - 1)                    
                        label2 = MC.Curr.GetLabel("+", 25, "CloisterBlack");                    
                    else                    
                        label2 = MC.Curr.GetLabel("=", 25, "CloisterBlack");
                    
                    label2.IsAntialiased = true;
                    label2.PositionX = startX - 12;
                    label2.PositionY = startY + 16;
                    recipesNode.AddChild(label2, 101);
                    k++;
                }

                var productInventoryItem1 = new InventoryItem();
                productInventoryItem1.ItemType = recipe.ProductType.ToString();
                var productSlot1 = new CraftingSlot();

                productSlot1.InventoryItem = productInventoryItem1;
                productSlot1.IsSelected = true;                
                productSlot1.X = startX;
                productSlot1.Y = startY;
                productSlot1.ShowCount = false;
                productSlot1.InventoryItem.Count = recipe.ProductCount;
                productSlot1.Draw(0.8f, 1f);
                productSlot1.Recipe = recipe;
                recipesNode.AddChild(productSlot1.Node, 999999);

                // An even j moves the next recipe to x 250 on the same row; an odd j returns to x
                // 0 one row down, so a full page of 8 fills rows at y 150, 119, 88 and 57.
                if (j % 2 == 0)
                {
                    startX = 250;
                }
                else if (j % 2 == 1)
                {
                    startX = 0;
                    startY -= yIncreaseStep;
                }
                j++;
            }            
        }

        /// <summary>
        /// -1 while no result slots exist; otherwise the index of the result slot being shown.
        /// </summary>
        int currentResultSlotIndex = -1;

        [NonSerialized]
        CCDrawNode drawNode = new CCDrawNode();
        /// <summary>
        /// Switches to recipe mode: hides the Craft button, the crafting view and the Recipes
        /// button itself, then opens the browser on its first page.
        /// </summary>
        private void RecipesButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Node.Visible)
                {
                    // Each click handler sets the world inventory's UsedInventoryTimeout to 0.
                    MC.Curr.World.Inventory.UsedInventoryTimeout = 0;

                    recipeButtonClickedTimer = 0;
                    var button = (Button)sender;
                    if (button.Node.Parent.Visible)
                    {
                        craftButton.Node.Visible = false;
                        recipesNode.Visible = true;
                        craftingNode.Visible = false;
                        button.Node.Visible = false;

                        firstRecipeIndex = 0;
                        DetermineVisibleRecipeButtons();
                        DisplayRecipes();
                    }
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Hides the shown result, moves one step right clamped to the last index and shows the new
        /// one. Exceptions are logged, not rethrown.
        /// </summary>
        private void ArrowRight_Click(object sender, EventArgs e)
        {
            try
            {
                if (Node.Visible)
                {
                    MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                    if (((ImageButton)sender).Node.Parent.Visible)
                    {
                        resultSlots[currentResultSlotIndex].Node.Visible = false;
                        currentResultSlotIndex++;
                        if (currentResultSlotIndex > resultSlots.Count - 1)
                            currentResultSlotIndex = resultSlots.Count - 1;
                        resultSlots[currentResultSlotIndex].Node.Visible = true;
                        DetermineArrowsVisibility();
                    }
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Both arrows are hidden first, then enabled by position, e.g. with 3 results index 0
        /// shows only the right arrow, index 2 only the left, and a single result shows neither.
        /// </summary>
        private void DetermineArrowsVisibility()
        {
            arrowLeft.Node.Visible = false;
            arrowRight.Node.Visible = false;
            if (resultSlots.Count > 0)
            {
                if (currentResultSlotIndex > 0)
                    arrowLeft.Node.Visible = true;
                if (currentResultSlotIndex < resultSlots.Count - 1)
                    arrowRight.Node.Visible = true;
            }
        }

        private void ArrowLeft_Click(object sender, EventArgs e)
        {
            try
            {
                if (Node.Visible)
                {
                    MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                    if (((ImageButton)sender).Node.Parent.Visible)
                    {
                        resultSlots[currentResultSlotIndex].Node.Visible = false;
                        currentResultSlotIndex--;
                        if (currentResultSlotIndex < 0)
                            currentResultSlotIndex = 0;
                        resultSlots[currentResultSlotIndex].Node.Visible = true;
                        DetermineArrowsVisibility();
                    }
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Crafts only in crafting mode with a result selected; recipesNode being hidden is checked
        /// as well as the panel.
        /// </summary>
        private void CraftButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Node.Visible && !recipesNode.Visible)
                {
                    MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                    if (((Button)sender).Node.Parent.Visible && resultSlots.Count > 0 && currentResultSlotIndex > -1)
                    {
                        MC.Curr.Tutorial.CompleteStep(TutorialStepName.Crafting);

                        var resultSlot = resultSlots[currentResultSlotIndex];
                        if (resultSlot.InventoryItem != null)
                        {
                            MC.Curr.PlaySound("hammer", 0.7f);
                            if (resultSlot.InventoryItem != null)
                            {
                                if (resultSlot.InventoryItem.ItemType == typeof(Stick).ToString())
                                    MC.Curr.Tutorial.CompleteStep(TutorialStepName.Sticks);
                                if (resultSlot.InventoryItem.ItemType == typeof(StonePickaxe).ToString())
                                    MC.Curr.Tutorial.CompleteStep(TutorialStepName.PickAxe);
                            }

                            // ItemType holds a full type name from Type.ToString(), so the product
                            // is created by name from the executing assembly and unwrapped from
                            // the returned handle.
                            var gameEntity = (GameEntity)Activator.CreateInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, resultSlot.InventoryItem.ItemType).Unwrap();
                            gameEntity.IsInitialized = false;
                            gameEntity.IsInventoryItem = true;
                            gameEntity.Initialize();
                            // Adds the recipe's product count taken from the result slot.
                            var newItem = Inventory.AddItem(gameEntity, resultSlot.InventoryItem.Count, 1, true);
                            newItem.UpdateLabel();
                            Inventory.SelectItem(newItem, false);
                            // Scrolls the item strip to show the new item, e.g. Index 5 gives (-5
                            // + 3) * 100 - 145 = -345 and Index 0 gives 155.
                            Inventory.ItemsNode.PositionX = (-newItem.Index + 3) * 100 - 25 - 120f;

                            Inventory.UpdateInventory(true, true);

                            // For each filled input slot, the chosen recipe's ingredient of the
                            // same entity type gives the count removed from the inventory; slots
                            // with no matching ingredient cost nothing.
                            foreach (var slot in craftingSlots)
                            {
                                if (slot.InventoryItem != null)
                                {
                                    var ingridient = resultSlot.Recipe.Ingridients.FirstOrDefault(i => i.EntityType == slot.InventoryItem.Entity.GetType());
                                    if (ingridient != null)
                                        Inventory.RemoveItem(slot.InventoryItem.Entity, ingridient.Count, false);
                                }
                            }

                            // Slots whose item type is gone from the inventory or has a count of 0
                            // or less are emptied; others keep their item so the recipe can be
                            // crafted again.
                            for (int i = craftingSlots.Count - 1; i >= 0; i--)
                            {
                                if (craftingSlots[i].InventoryItem != null)
                                {
                                    var invItem = Inventory.Items.FirstOrDefault(x => x.ItemType == craftingSlots[i].InventoryItem.ItemType);
                                    if (invItem == null || invItem.Count <= 0)
                                    {
                                        craftingSlots[i].IsSelected = false;
                                        craftingSlots[i].InventoryItem = null;
                                        craftingSlots[i].Draw(2f, 2f);
                                    }
                                }
                            }

                            // Recomputes the results, since the inventory and the input slots have
                            // just changed.
                            CheckRecipe();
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
        /// Empties input slots that hold an entity and removes every result slot node from
        /// craftingNode, then hides the arrows. The resultSlots list and currentResultSlotIndex are
        /// left as they are for the next CheckRecipe to replace.
        /// </summary>
        internal void Clean()
        {
            foreach (var slot in craftingSlots)
            {
                if (slot.InventoryItem != null && slot.InventoryItem.Entity != null)
                {
                    slot.Node.RemoveAllChildren();                    
                    slot.InventoryItem = null;
                    slot.IsSelected = false;
                    slot.Draw(2f, 2f);
                }
            }
            foreach (var slot in resultSlots)
            {
                if (slot.InventoryItem != null)
                {
                    craftingNode.RemoveChild(slot.Node);
                    slot.Node.RemoveAllChildren();                    
                    slot.InventoryItem = null;
                    slot.IsSelected = false;
                    slot.Draw(2f, 2f);
                }
            }

            arrowLeft.Node.Visible = false;
            arrowRight.Node.Visible = false;
        }

        /// <summary>
        /// In recipe mode it returns to the crafting view, showing Craft only if results exist; in
        /// crafting mode it hides the whole panel.
        /// </summary>
        private void ExitButton_Click(object sender, EventArgs e)
        {
            if (Node.Visible)
            {                
                MC.Curr.World.Inventory.UsedInventoryTimeout = 0;
                if (recipesNode.Visible)
                {
                    craftButton.Node.Visible = resultSlots.Count > 0;
                    recipesNode.Visible = false;
                    craftingNode.Visible = true;
                    recipesButton.Node.Visible = true;

                    prevRecipesPage.Node.Visible = false;
                    nextRecipesPage.Node.Visible = false;
                }
                else
                {
                    Node.Visible = false;
                }
            }
        }

        /// <summary>
        /// Only the first touch counts, and only while the crafting view is shown and the inventory
        /// has a current item.
        /// </summary>
        private void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
        {
            try
            {
                if (!Node.Visible || !craftingNode.Visible)
                    return;

                if (touches.Count > 0 && Inventory.CurrentItem != null)
                {
                    var touch = touches[0];
                    foreach (var slot in craftingSlots)
                    {
                        // Converts the slot box to world space by adding the slot's position and
                        // the panel's world position; craftingNode is added at the origin, so it
                        // adds no offset.
                        var bb = slot.BoundingBox;
                        bb.Origin = bb.Origin + slot.Node.Position;
                        bb.Origin = bb.Origin + this.Node.PositionWorldspace;

                        if (bb.ContainsPoint(touch.Location))
                        {
                            if (Inventory.CurrentItem == null)
                                break;

                            // Tapping a filled slot while holding the same item type, or any
                            // CraftingTool, empties that slot instead of filling it.
                            if (slot.InventoryItem != null && (Inventory.CurrentItem.ItemType == slot.InventoryItem.ItemType || Inventory.CurrentItem.Entity is CraftingTool))
                            {
                                slot.InventoryItem = null;
                                slot.IsSelected = false;
                                slot.ShowCount = false;
                                slot.Draw(2f, 2f);
                                break;
                            }

                            // A CraftingTool is never placed, and an item fills no more slots than
                            // its count, e.g. count 2 already in 2 slots gives 2 - 2 = 0 and is
                            // rejected.
                            if (Inventory.CurrentItem.Entity is CraftingTool || Inventory.CurrentItem.Count - CountCurrentlyUsedItem(Inventory.CurrentItem) <= 0)
                                break;

                            // The slot refers to the inventory's own item object, so later count
                            // changes show through it.
                            slot.InventoryItem = Inventory.CurrentItem;
                            slot.IsSelected = true;
                            slot.ShowCount = false;
                            slot.Draw(2f, 2f);
                            break;
                        }
                    }

                    // Runs after every such touch, even one that hit no slot.
                    CheckRecipe();
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Counts slots holding the item type, not units, so each slot uses one unit in the check
        /// above.
        /// </summary>
        private int CountCurrentlyUsedItem(InventoryItem currentItem)
        {            
            int total = 0;
            foreach (var slot in craftingSlots)
            {
                if (slot.InventoryItem != null && slot.InventoryItem.ItemType == currentItem.ItemType)
                    total ++;
            }
            return total;
        }

        /// <summary>
        /// Detaches the old result nodes, then builds one hidden result slot per met recipe found
        /// for the current input slots.
        /// </summary>
        private void CheckRecipe()
        {
            foreach (var slot in resultSlots)
                craftingNode.RemoveChild(slot.Node, true);

            resultSlots = new List<CraftingSlot>();            

            var metRecipes = new AvailableRecipes().GetMetRecipes(craftingSlots);
            foreach (var metRecipe in metRecipes)
                AddResultSlot(metRecipe, metRecipe.ProductScale);

            // The index survives a rebuild while still in range: -1 becomes 0, and e.g. index 2
            // with only 1 result falls back to 0.
            if (resultSlots.Count > 0)
            {
                resultSlots[0].IsSelected = true;
                if (currentResultSlotIndex == -1)
                    currentResultSlotIndex = 0;
                // The Craft button is shown only outside recipe mode.
                if (!recipesNode.Visible)
                    craftButton.Node.Visible = true;
                if (currentResultSlotIndex >= resultSlots.Count)
                    currentResultSlotIndex = 0;
                if (currentResultSlotIndex >= 0 && currentResultSlotIndex < resultSlots.Count)
                    resultSlots[currentResultSlotIndex].Node.Visible = true;
            }
            else
            {
                currentResultSlotIndex = -1;
                craftButton.Node.Visible = false;
            }

            DetermineArrowsVisibility();
        }

        /// <summary>
        /// Each result slot sits at (355, 80), starts hidden and carries its recipe so crafting
        /// knows which ingredients to deduct.
        /// </summary>
        private void AddResultSlot(Recipe recipe, float scale = 1)
        {
            var productInventoryItem = new InventoryItem();
            productInventoryItem.ItemType = recipe.ProductType.ToString();
            var productSlot = new CraftingSlot();

            productSlot.InventoryItem = productInventoryItem;
            productSlot.IsSelected = true;            
            productSlot.X = 355;
            productSlot.Y = 80;
            productSlot.InventoryItem.Count = recipe.ProductCount;
            productSlot.Draw(2f, 2f);
            productSlot.Recipe = recipe;
            productSlot.Node.Visible = false; 
            craftingNode.AddChild(productSlot.Node, 0);     
            resultSlots.Add(productSlot);

            // The product count is drawn at (32, 32) inside the slot node, so it moves and hides
            // with the slot.
            var countLabel = MC.Curr.GetLabel(recipe.ProductCount.ToString(), 35, "CloisterBlack");                        
            countLabel.IsAntialiased = true; 
            countLabel.PositionX = 32;
            countLabel.PositionY = 32;
            productSlot.Node.AddChild(countLabel, 121);            
        }        
    }
}
