/*
 * Sets up an iron storage resource after base initialization succeeds. It is solid, places a Void
 * block and draws from the shared entities animation file. It gets its own light with colour (255,
 * 216, 0) at intensity 255. If the base fails it returns false and configures nothing.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class IronResource : StorageResource
    {
        public IronResource()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "铁";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation anim = animations.Find(item => item.Name == "GoldenIngot");

                CurrentAnimation = anim;
                this.LightEmitting = new Light(new CCColor3B(255, 216, 0), 255);
                Node.ZOrder = 9999999;
                Node.Scale = 1;
                return true;
            }
            return false;
        }
    }
}
