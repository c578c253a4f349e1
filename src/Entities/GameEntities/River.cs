/*
 * River terrain feature drawn through a separate sprite chosen from its neighbouring tiles.
 * Initialize sets yields, movement and defense, marks the feature improved and hides the default
 * sprite. Draw computes a 4-bit neighbour mask with GetMaskId and replaces RiverSprite with the
 * frame for that mask. UpdateState reapplies the gold yield while the feature is improved.
 */
namespace Fenvivel.Entities.GameEntities
{
    using CocosSharp;
    using ContentRuntime.Animations;
    using Microsoft.Xna.Framework;
    using System;
    using Utils;

    [Serializable]
    public class River : TerrainFeature
    {
        [NonSerialized]
        public CCSprite RiverSprite;

        /// <summary>
        /// Holds -1 until Draw first stores a mask.
        /// </summary>
        [NonSerialized]
        private int currentMaskId = -1;

        public River() : base()
        {
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                Yield.Food.Count = 1;
                Yield.Gold.Count = 1;
                MovementCost = 0;
                DefenseBonus = 0.25f;
                Caption = "河流";
                PlacedBlockType = Blocks.Mountain;
                IsSolid = true;
                VisibilityBonus = 0;

                LoadAnimations(@"Content/Animations/entitiesanimations.achx");

                IsImproved = true;
                unimprovedAnimation = animations.Find(item => item.Name == "Mine");
                improvedAnimation = animations.Find(item => item.Name == "Mine");

                CurrentAnimation = improvedAnimation;
                // The entity's own sprite stays hidden because the river is shown through
                // RiverSprite instead.
                Sprite.Visible = false;

                Node.ZOrder = 999999990;
                Node.Scale = 1;
                UpdateState();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Bit values are left 8, top 4, right 2 and bottom 1. A side counts as 1 when the
        /// neighbour in the current chunk has a river or lies outside the world bounds. For
        /// example, an interior tile with river neighbours only to the right and below gives 2 + 1
        /// = 3, and a tile on the left edge with no river neighbours gives 8.
        /// </summary>
        private int GetMaskId()
        {
            var bottomId = (LocationY + 1 < World.Rows && !Fenvivel.Utils.MC.Curr.World.CurrentChunk.TileMap[LocationX, LocationY + 1].HasRiver) ? 0 : 1;
            var rightId = (LocationX + 1 < World.Columns && !Fenvivel.Utils.MC.Curr.World.CurrentChunk.TileMap[LocationX + 1, LocationY].HasRiver) ? 0 : 1;
            var topId = (LocationY - 1 >= 0 && !Fenvivel.Utils.MC.Curr.World.CurrentChunk.TileMap[LocationX, LocationY - 1].HasRiver) ? 0 : 1;
            var leftId = (LocationX - 1 >= 0 && !Fenvivel.Utils.MC.Curr.World.CurrentChunk.TileMap[LocationX - 1, LocationY].HasRiver) ? 0 : 1;

            return leftId * 8 + topId * 4 + rightId * 2 + bottomId;
        }

        /// <summary>
        /// Removing the old sprite first keeps at most one river sprite on the node.
        /// </summary>
        internal void Draw(bool redraw = false)
        {
            var maskId = GetMaskId();
            currentMaskId = maskId;

            if (RiverSprite != null)
            {
                Node.RemoveChild(RiverSprite, true);
                RiverSprite = null;
            }

            RiverSprite = new CCSprite(Tiles.CreateOrGetRiverFrame(maskId).SpriteFrame);
            Node.AddChild(RiverSprite, 99999990);
            currentMaskId = maskId;
        }

        /// <summary>
        /// Runs after the base update so a gold count of 1 holds whenever the river is improved.
        /// </summary>
        public override void UpdateState()
        {
            base.UpdateState();

            if (IsImproved)
                Yield.Gold.Count = 1;
        }
    }
}
