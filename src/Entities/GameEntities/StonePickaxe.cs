/*
 * Defines a stone pickaxe tool. After base initialization succeeds, it sets a general strength of
 * 1 and a 100-use limit, registers stronger values against stone and ore blocks and against
 * certain entity types, and selects the "StonePickaxe" animation.
 */
using System;

namespace Fenvivel.Entities.GameEntities
{
	[Serializable]
	public class StonePickaxe : Tools.Tool
	{
		public StonePickaxe()
			: base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				Caption = "石稿";
				PlacedBlockType = Blocks.Void;
				IsSolid = true;
				Strength = 1;
				MaxNumberOfUses = 100;
				// As with the axe, a zero count is treated as unset and refilled to
				// MaxNumberOfUses, and any nonzero remaining count is kept.
				if (CurrentNumberOfUses == 0)
					CurrentNumberOfUses = MaxNumberOfUses;

				// Stone, coal, gold and iron each get 6, well above the pickaxe's general Strength
				// of 1.
				strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Stone, Strength = 6 });
				strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Coal, Strength = 6 });
				strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Gold, Strength = 6 });
				strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Iron, Strength = 6 });
				// Creatures get 3, one less than the axe's 4, while doors, torches and ladders get
				// 1.
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Zombie), Strength = 3 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Door), Strength = 1 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Torch), Strength = 1 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Ladder), Strength = 1 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Chicken), Strength = 3 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Skeleton), Strength = 3 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Settler), Strength = 3 });

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				var anim = animations.Find(item => item.Name == "StonePickaxe");
				CurrentAnimation = anim;
				// The pickaxe is drawn with the same ZOrder and 0.8 scale as the other item
				// entities.
				Node.ZOrder = 9999999;
				Node.Scale = .8f;
                return true;
			}
			return false;
		}
	}
}
