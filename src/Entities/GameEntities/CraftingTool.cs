/*
 * Configures a crafting tool once base tool initialization succeeds: a caption, the Crafting
 * animation, scale 0.7 and strength 1. A failed base returns false with nothing set. The stove
 * screen refuses this tool as an ingredient or as fuel.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class CraftingTool : Tools.Tool
    {
        public CraftingTool()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                Caption = "制作";
                LoadAnimations("Content/Animations/entitiesanimations.achx");

                Animation anim = animations.Find(item => item.Name == "Crafting");
                CurrentAnimation = anim;
                Node.ZOrder = 9999999;
                Node.Scale = 0.7f;
                Strength = 1;
                return true;
            }
            return false;
        }
    }
}
