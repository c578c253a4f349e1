/*
 * Defines a stone axe tool. After base initialization succeeds, it sets a general strength and a
 * use limit, registers stronger values against certain blocks and entity types, and selects the
 * "StoneAxe" animation from the shared animation file.
 */
using System;

namespace Fenvivel.Entities.GameEntities
{
	[Serializable]
	public class StoneAxe : Tools.Tool
	{
		public StoneAxe()
			: base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				Caption = "石斧";
				PlacedBlockType = Blocks.Void;
				IsSolid = true;
				Strength = 2;
				MaxNumberOfUses = 100;
				// Zero counts as unset: a new axe starts with all 100 uses, while a nonzero count,
				// such as 37, is left unchanged.
				if (CurrentNumberOfUses == 0)
					CurrentNumberOfUses = MaxNumberOfUses;

				// Block-specific strengths, trunk 3 and plank 5, sit above the axe's general
				// Strength of 2.
				strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Trunk, Strength = 3 });
				strengthAgainst.Add(new StrengthAgainst() { ItemType = Blocks.Plank, Strength = 5 });
				// Entity types are matched by their Type; creatures get 4, while doors, torches
				// and ladders get 1.
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Zombie), Strength = 4 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Door), Strength = 1 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Torch), Strength = 1 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Ladder), Strength = 1 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Chicken), Strength = 4 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Settler), Strength = 4 });
				strengthAgainstEntity.Add(new StrengthAgainstEntity() { EntityType = typeof(Skeleton), Strength = 4 });

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				var anim = animations.Find(item => item.Name == "StoneAxe");
				CurrentAnimation = anim;
				// The axe uses the same large ZOrder and 0.8 scale as the stick.
				Node.ZOrder = 9999999;
				Node.Scale = .8f;
                return true;
			}
			return false;
		}
	}
}
