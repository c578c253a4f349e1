/*
 * Defines four item types that share one pattern: each sets its properties and picks its animation
 * from entitiesanimations.achx by name, but only after base initialization succeeds, and otherwise
 * returns false. CoalIngot carries default energy. IronNugget transforms into IronIngot. Plank is
 * placeable and transforms into CoalIngot. TreeSapling is placeable as a sapling block and uses
 * the leaf falling acceleration.
 */
using System;
using ContentAnimation = Fenvivel.ContentRuntime.Animations.Animation;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class CoalIngot : PhysicsEntity
    {
        public CoalIngot()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {                
                // Keeps energy that is already set, for example after loading. When either value
                // is zero, both reset to 25.
                if (Energy == 0 || InitialEnergy == 0)
                {
                    InitialEnergy = 25f;
                    Energy = InitialEnergy;
                }
                Caption = "煤";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                ContentAnimation itemAnimation = animations.Find(item => item.Name == "CoalIngot");
                CurrentAnimation = itemAnimation;

                Node.ZOrder = 9999999;

                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }

    [Serializable]
    public class IronNugget : PhysicsEntity
    {
        public IronNugget()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "铁块";
                PlacedBlockType = Blocks.Void;
                // Stored as the full type-name string of IronIngot, to be reached at energy level
                // 25.
                TransformedEntityType = typeof(IronIngot).ToString();
                TransformEnergyLevel = 25.0f;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                ContentAnimation itemAnimation = animations.Find(item => item.Name == "IronNugget");
                CurrentAnimation = itemAnimation;
                Node.ZOrder = 9999999;

                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }

    [Serializable]
    public class Plank : PhysicsEntity
    {
        public Plank()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // A plank turns into a CoalIngot at energy level 10, which is lower than the 25
                // used by the nuggets.
                TransformedEntityType = typeof(CoalIngot).ToString();
                TransformEnergyLevel = 10.0f;
                IsPlaceable = true;
                Caption = "木板";
                // Placing a plank creates a Blocks.Plank tile, unlike CoalIngot and IronNugget,
                // which use Blocks.Void and are not placeable.
                PlacedBlockType = Blocks.Plank;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                ContentAnimation itemAnimation = animations.Find(item => item.Name == "Plank");
                CurrentAnimation = itemAnimation;

                Node.ZOrder = 9999999;

                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }

    [Serializable]
    public class TreeSapling : PhysicsEntity
    {
        public TreeSapling()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "树苗";
                // Placing the item creates a Blocks.TreeSapling tile.
                PlacedBlockType = Blocks.TreeSapling;
                IsSolid = true;
                // Uses the same -50 falling acceleration as Leaf.
                FallingAcceleration = -50f;
                IsPlaceable = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                ContentAnimation itemAnimation = animations.Find(item => item.Name == "TreeSapling");
                CurrentAnimation = itemAnimation;

                Node.ZOrder = 9999999;

                Node.Scale = 0.8f;

                return true;
            }
            return false;
        }
    }
}
