/*
 * Defines a fixed crafting recipe book and a lookup that filters it against the contents of
 * crafting slots. The constructor builds every recipe once and stores them in recipeList. Each
 * recipe pairs a product type and a count with an ordered list of ingredient entries.
 * GetMetRecipes walks that list and asks each Recipe whether the given slots satisfy it, so the
 * matching rule lives in Recipe, not here.
 */
using System;
using Fenvivel.Entities.GameEntities;
using CocosSharp;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Fenvivel.ContentLoading.Animations;

namespace Fenvivel.Entities.UI
{
    /// <summary>
    /// One required input of a recipe: an entity type paired with a quantity.
    /// </summary>
    public class Ingridient
    {
        public bool Checked;
        /// <summary>
        /// Every entry built in this file uses 1, and a type needed several times appears as
        /// several entries instead.
        /// </summary>
        public int Count;
        /// <summary>
        /// A class token such as typeof(Plank), not an entity object.
        /// </summary>
        public Type EntityType;
    }

    /// <summary>
    /// Owns the full recipe list, and each new instance builds its own copy of every recipe.
    /// </summary>
    public class AvailableRecipes
    {
        /// <summary>
        /// This list is public and can be changed: callers can add or remove recipes after
        /// construction, and GetMetRecipes sees those changes. Setting it to null makes
        /// GetMetRecipes throw at the foreach.
        /// </summary>
        public List<Recipe> recipeList;


        /// <summary>
        /// Returns a fresh list, so the caller can change it without touching recipeList. Recipes
        /// keep the order they were added in the constructor, and more than one can pass for the
        /// same slots, since the stone axe, pickaxe and shovel share one ingredient list.
        /// </summary>
        public List<Recipe> GetMetRecipes(List<CraftingSlot> craftingIngridients)
        {
            var result = new List<Recipe>();

            foreach (var recipe in recipeList)
            {
                // The test is left entirely to Recipe.IsConditionMet, and this loop itself neither
                // counts nor changes slot contents.
                if (recipe.IsConditionMet(craftingIngridients))
                    result.Add(recipe);
            }

            // Empty when no recipe passes, never null.
            return result;
        }

        /// <summary>
        /// Builds the recipes in a fixed order, which is the order GetMetRecipes reports matches
        /// in. Each block creates a Recipe, sets its product and yield, appends ingredient entries,
        /// then adds it to the list.
        /// </summary>
        public AvailableRecipes()
        {
            recipeList = new List<Recipe>();

            // Lumberjack
            var lumberjack = new Recipe();
            // Plank is listed twice as two separate entries around the StoneAxe entry, rather than
            // once with Count 2.
            lumberjack.ProductType = typeof (LumberjackFrame);
            lumberjack.ProductCount = 1;
            lumberjack.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Plank)});
            lumberjack.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(StoneAxe) });
            lumberjack.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Plank) });
            recipeList.Add(lumberjack);

            // Mountain
            var mountain = new Recipe();
            mountain.ProductType = typeof (Mountain);
            mountain.ProductCount = 1;
            mountain.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Leaf)});
            mountain.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Leaf) });
            mountain.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Leaf) });
            recipeList.Add(mountain);

            // Torch
            var torch = new Recipe();
            torch.ProductType = typeof (Torch);
            // Yield per craft: one Stick and one CoalIngot give 2 torches.
            torch.ProductCount = 2;
            torch.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            torch.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(CoalIngot) });
            recipeList.Add(torch);

            // Planks
            var planks = new Recipe();
            planks.ProductType = typeof (Plank);
            // One TimberResource gives 4 planks, and the sticks recipe below turns each plank into
            // 4 sticks, so one timber can end as 16 sticks.
            planks.ProductCount = 4;
            planks.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (TimberResource)});
            recipeList.Add(planks);

            // Sticks
            var sticks = new Recipe();
            sticks.ProductType = typeof (Stick);
            sticks.ProductCount = 4;
            sticks.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Plank)});
            recipeList.Add(sticks);

            // Door
            var door = new Recipe();
            door.ProductType = typeof (Door);
            door.ProductCount = 1;
            // This is the only recipe here that sets ProductScale, and all others keep whatever
            // default Recipe gives it.
            door.ProductScale = 0.5f;
            door.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Plank)});
            door.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Plank) });
            door.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Plank) });
            recipeList.Add(door);

            // Stone Sword
            var stoneSword = new Recipe();
            stoneSword.ProductType = typeof (StoneSword);
            stoneSword.ProductCount = 1;
            stoneSword.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            stoneSword.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(StoneResource) });
            stoneSword.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(StoneResource) });
            recipeList.Add(stoneSword);

            // Stone Axe
            var stoneAxe = new Recipe();
            // Same ingredient list as the pickaxe and shovel below (two Sticks, one
            // StoneResource), and only ProductType tells these three apart.
            stoneAxe.ProductType = typeof (StoneAxe);
            stoneAxe.ProductCount = 1;
            stoneAxe.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            stoneAxe.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Stick) });
            stoneAxe.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(StoneResource) });
            recipeList.Add(stoneAxe);

            // Stone Pickaxe
            var stonePickaxe = new Recipe();
            stonePickaxe.ProductType = typeof (StonePickaxe);
            stonePickaxe.ProductCount = 1;
            stonePickaxe.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            stonePickaxe.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Stick) });
            stonePickaxe.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(StoneResource) });
            recipeList.Add(stonePickaxe);

            // Stone Shovel
            var stoneShovel = new Recipe();
            stoneShovel.ProductType = typeof (StoneShovel);
            stoneShovel.ProductCount = 1;
            stoneShovel.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            stoneShovel.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Stick) });
            stoneShovel.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(StoneResource) });
            recipeList.Add(stoneShovel);

            // Iron Sword
            var ironSword = new Recipe();
            ironSword.ProductType = typeof (IronSword);
            ironSword.ProductCount = 1;
            ironSword.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            ironSword.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(IronIngot) });
            ironSword.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(IronIngot) });
            recipeList.Add(ironSword);

            // Iron Axe
            var ironAxe = new Recipe();
            // Like the stone tools, the iron axe, pickaxe and shovel share two Sticks and one
            // IronIngot and differ only in product.
            ironAxe.ProductType = typeof (IronAxe);
            ironAxe.ProductCount = 1;
            ironAxe.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            ironAxe.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Stick) });
            ironAxe.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(IronIngot) });
            recipeList.Add(ironAxe);

            // Iron Pickaxe
            var ironPickaxe = new Recipe();
            ironPickaxe.ProductType = typeof (IronPickaxe);
            ironPickaxe.ProductCount = 1;
            ironPickaxe.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            ironPickaxe.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Stick) });
            ironPickaxe.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(IronIngot) });
            recipeList.Add(ironPickaxe);

            // Iron Shovel
            var ironShovel = new Recipe();
            ironShovel.ProductType = typeof (IronShovel);
            ironShovel.ProductCount = 1;
            ironShovel.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            ironShovel.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Stick) });
            ironShovel.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(IronIngot) });
            recipeList.Add(ironShovel);

            // Stove
            var stove = new Recipe();
            stove.ProductType = typeof (Stove);
            stove.ProductCount = 1;
            stove.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(StoneResource) });
            stove.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(StoneResource) });
            stove.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(StoneResource) });
            recipeList.Add(stove);

            // Chest
            var chest = new Recipe();
            chest.ProductType = typeof (Chest);
            chest.ProductCount = 1;
            // Same three Plank entries as the door recipe, but with no ProductScale set.
            chest.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Plank)});
            chest.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Plank) });
            chest.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Plank) });
            recipeList.Add(chest);

            // Ladder
            var ladder = new Recipe();
            ladder.ProductType = typeof (Ladder);
            // Three Sticks give 2 ladders, and since one Plank gives 4 Sticks, a pair of ladders
            // takes less than one plank's worth of sticks.
            ladder.ProductCount = 2;
            ladder.Ingridients.Add(new Ingridient() {Count = 1, EntityType = typeof (Stick)});
            ladder.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Stick) });
            ladder.Ingridients.Add(new Ingridient() { Count = 1, EntityType = typeof(Stick) });
            recipeList.Add(ladder);
        }
    }
}
