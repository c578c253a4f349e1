/*
 * Defines an iron ingot physics entity. Once base setup succeeds, Initialize makes it solid, sets
 * a Void placed block type and shows the IronIngot animation from the shared entity sheet.
 */
using Fenvivel.ContentRuntime.Animations;
using System;
namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class IronIngot : PhysicsEntity
    {
        public IronIngot()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "铁锭";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation a = animations.Find(item => item.Name == "IronIngot");
                CurrentAnimation = a;
                Node.ZOrder = 9999999;
                // Drawn at 0.8 scale, smaller than the resource entities, which use 1.
                Node.Scale = 0.8f;
                return true;
            }
            return false;
        }

    }
}
