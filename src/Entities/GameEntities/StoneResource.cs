/*
 * Sets up a stone storage resource once base initialization succeeds. It is placeable and solid,
 * places a CobbleStone block and shows the CobbleStone animation at full scale. Unlike the iron
 * resource it emits no light. If the base fails it returns false.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class StoneResource : StorageResource
    {
        public StoneResource()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                Caption = "石头";
                PlacedBlockType = Blocks.CobbleStone;
                IsSolid = true;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                Animation anim = animations.Find(item => item.Name == "CobbleStone");
                Node.ZOrder = 9999999;
                CurrentAnimation = anim;
                Node.Scale = 1;
                return true;
            }
            return false;
        }
    }
}
