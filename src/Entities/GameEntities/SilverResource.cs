/*
 * Defines a storable silver resource. Once base StorageResource setup succeeds, Initialize sets
 * its caption, makes it solid with a Void placed block type, shows the SilverResource animation
 * from the shared entity sheet and attaches a light.
 */
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class SilverResource : StorageResource
    {
        public SilverResource()
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "银";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation a = animations.Find(item => item.Name == "SilverResource");
                CurrentAnimation = a;
                // Uses the same light color and second argument as HorseResource.
                LightEmitting = new Light(new CCColor3B(255, 216, 0), 255);
                Node.ZOrder = 9999999;
                Node.Scale = 1f;

                return true;
            }
            return false;
        }

    }
}
