/*
 * Sets up a solid, placeable physics entity whose placed block type is Gold. The setup runs only
 * when base initialization succeeds, and it picks its animation by name.
 */
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class GoldBlock : PhysicsEntity
    {
        public GoldBlock()
            : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                Caption = "金砖";
                PlacedBlockType = Blocks.Gold;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var cur = animations.Find(item => item.Name == "GoldBlock");
                // ZOrder 9999999 and scale 0.8 match the tools, so they draw at the same layer and
                // size.
                Node.ZOrder = 9999999;
                CurrentAnimation = cur;
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }
    }
}
