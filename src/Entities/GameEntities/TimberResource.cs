/*
 * Defines a storable timber resource. After base initialization it records CoalIngot as the type
 * it transforms into at an energy level of 15, becomes solid and shows the Trunk animation.
 */
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class TimberResource : StorageResource
    {
        public TimberResource()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                TransformedEntityType = typeof(CoalIngot).ToString();
                TransformEnergyLevel = 15f;
                Caption = "木材";
                // Placing it creates a Trunk block, the same tile type that Lumberjack.FindTree
                // searches for and chops.
                PlacedBlockType = Blocks.Trunk;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation a = animations.Find(item => item.Name == "Trunk");
                CurrentAnimation = a;
                Node.ZOrder = 9999999;
                Node.Scale = 1f;

                return true;
            }
            return false;
        }

    }
}
