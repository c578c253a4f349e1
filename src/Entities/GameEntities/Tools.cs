/*
 * Configures six serializable tools, two stone and four iron, each overriding Initialize in the
 * same way. Only when the base Tool initialization returns true does it set the caption, solidity,
 * a general Strength, strength entries per block type and per entity type, a use budget and its
 * animation, and then return true. Otherwise it returns false and sets none of these. None of them
 * places a block, since PlacedBlockType is Void. Each takes its animation by its own class name
 * from the file GoldBlock also loads, so that animation entry's name must match.
 */
using System;
using Fenvivel.Entities.GameEntities.Tools;

namespace Fenvivel.Entities.GameEntities
{
    /// <summary>
    /// Stone sword: sets the swing sound in useSound and lists Leafes at 10 and four creature types
    /// at 6, with 100 uses. The iron sword uses the same layout with doubled creature values (12)
    /// and 500 uses.
    /// </summary>
    [Serializable]
    public class StoneSword : Tool
    {
        public StoneSword()
            : base()
        {
        }

        public override bool Initialize()
        {
            // When base initialization fails, the method returns false before any field below is
            // touched.
            if (base.Initialize())
            {
                useSound = "59992__qubodup__swosh-sword-swing";
                Caption = "石剑";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                Strength = 1;
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Leafes, Strength = 10 });

                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 6 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 6 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Settler), Strength = 6 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 6 });
                // MaxNumberOfUses is assigned before the check below because the check copies it.
                // A nonzero CurrentNumberOfUses is kept, so a sword at 40 of 100 stays at 40,
                // while 0 becomes 100.
                this.MaxNumberOfUses = 100;
                if (this.CurrentNumberOfUses == 0)
                    this.CurrentNumberOfUses = this.MaxNumberOfUses;

                // The entry named StoneSword becomes the current animation, and scale and layer
                // then match GoldBlock.
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var cur = animations.Find(item => item.Name == "StoneSword");
                CurrentAnimation = cur;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Stone shovel: unlike the swords it sets no useSound here, and it lists Mountain at 2 and
    /// four creature types at 2, with 100 uses.
    /// </summary>
    [Serializable]
    public class StoneShovel : Tool
    {
        public StoneShovel()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "石锹";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;

                // The general Strength of 2 equals the single Mountain entry. The iron shovel
                // doubles Mountain to 4 and raises creatures to 3.
                Strength = 2;
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Mountain, Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Settler), Strength = 2 });

                // Assigned before the zero check, so a shovel with 0 uses starts at 100.
                this.MaxNumberOfUses = 100;
                if (this.CurrentNumberOfUses == 0)
                    this.CurrentNumberOfUses = this.MaxNumberOfUses;

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var cur = animations.Find(item => item.Name == "StoneShovel");
                CurrentAnimation = cur;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Iron sword: same sound and general Strength 1 as the stone sword, but Leafes at 15,
    /// creatures at 12 and 500 uses.
    /// </summary>
    [Serializable]
    public class IronSword : Tool
    {
        public IronSword()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                useSound = "59992__qubodup__swosh-sword-swing";
                Caption = "铁剑";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                Strength = 1;
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Leafes, Strength = 15 });

                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 12 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 12 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Settler), Strength = 12 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 12 });
                // As with the stone sword, a nonzero use count is left as it is, and only 0 is
                // replaced by 500.
                this.MaxNumberOfUses = 500;
                if (this.CurrentNumberOfUses == 0)
                    this.CurrentNumberOfUses = this.MaxNumberOfUses;

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var cur = animations.Find(item => item.Name == "IronSword");
                CurrentAnimation = cur;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Iron axe: besides Trunk (6) and Plank (10), it lists the Door, Torch and Ladder entity types
    /// at 2 alongside four creature types at 8.
    /// </summary>
    [Serializable]
    public class IronAxe : Tool
    {
        public IronAxe()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "铁斧";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                Strength = 2;
                // Here the use budget comes before the strength entries; the zero check needs only
                // the MaxNumberOfUses assigned just above it.
                this.MaxNumberOfUses = 500;
                if (this.CurrentNumberOfUses == 0)
                    this.CurrentNumberOfUses = this.MaxNumberOfUses;
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Trunk, Strength = 6 });
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Plank, Strength = 10 });

                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 8 });
                // Door, Torch and Ladder get 2, a quarter of the 8 given to the creature types.
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Door), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Torch), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Ladder), Strength = 2 });

                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 8 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Settler), Strength = 8 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 8 });

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var cur = animations.Find(item => item.Name == "IronAxe");
                CurrentAnimation = cur;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Iron pickaxe: of these six tools it alone has an entry for Gold, the block type that
    /// GoldBlock places.
    /// </summary>
    [Serializable]
    public class IronPickaxe : Tool
    {
        public IronPickaxe()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "铁镐";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                Strength = 2;
                this.MaxNumberOfUses = 500;
                if (this.CurrentNumberOfUses == 0)
                    this.CurrentNumberOfUses = this.MaxNumberOfUses;
                // Every block entry is 12, six times the general Strength of 2.
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Iron, Strength = 12 });
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Coal, Strength = 12 });
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Gold, Strength = 12 });
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Iron, Strength = 12 });

                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 6 });
                // Door, Torch and Ladder get the same 2 as on the iron axe, while creatures get 6
                // here against 8 on the axe.
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Door), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Torch), Strength = 2 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Ladder), Strength = 2 });

                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 6 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 6 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Settler), Strength = 6 });

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var cur = animations.Find(item => item.Name == "IronPickaxe");
                CurrentAnimation = cur;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Iron shovel: the stone shovel's layout with Mountain at 4, creatures at 3 and 500 uses
    /// instead of 100.
    /// </summary>
    [Serializable]
    public class IronShovel : Tool
    {
        public IronShovel()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "铁锹";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                Strength = 2;
                this.strengthAgainst.Add(new StrengthAgainst { ItemType = Blocks.Mountain, Strength = 4 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Zombie), Strength = 3 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Chicken), Strength = 3 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Skeleton), Strength = 3 });
                this.strengthAgainstEntity.Add(new StrengthAgainstEntity { EntityType = typeof(Settler), Strength = 3 });

                // Assigned before the zero check, so a shovel with 0 uses starts at 500.
                this.MaxNumberOfUses = 500;
                if (this.CurrentNumberOfUses == 0)
                    this.CurrentNumberOfUses = this.MaxNumberOfUses;

                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var cur = animations.Find(item => item.Name == "IronShovel");
                CurrentAnimation = cur;
                Node.ZOrder = 9999999;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }
}
