/*
 * Defines a storage resource for coins. Its Initialize runs only after the base succeeds and sets
 * the caption, a Void placed block, solidity, the "GoldenCoins" animation and a light.
 */
using Fenvivel.ContentRuntime.Animations;
using System;
using System.Xml.Serialization;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class GoldResource : StorageResource
    {
        public GoldResource() 
        {

        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "金币";
                PlacedBlockType = Blocks.Void;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                var anim = animations.Find(item => item.Name == "GoldenCoins");
                CurrentAnimation = anim;
                // Emits a gold-coloured light at intensity 255.
                LightEmitting = new Light(new CocosSharp.CCColor3B(255, 216, 0), 255);
                // This very large ZOrder draws the coins above nodes with lower order.
                Node.ZOrder = 9999999;
                Node.Scale = 1f;
                
          
                return true;
            }
            return false;
        }

       
    }
}
