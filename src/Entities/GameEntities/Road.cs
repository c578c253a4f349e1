/*
 * Sets up a road terrain feature whose look comes from its neighbours rather than from its own
 * sprite: the base sprite is hidden and two extra sprites are layered on the node. GetMaskId packs
 * the four orthogonal neighbours into a 4-bit number, and GetDiagonalMaskId does the same for the
 * four diagonal ones; both read the current chunk's tile map. Draw turns each number into a frame
 * from Tiles and replaces a sprite only when its number changes. The road starts improved, so
 * UpdateState gives it one gold.
 */
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Road : TerrainFeature
    {
        public Road() : base() { }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                IsPlaceable = true;
                MovementCost = 0;

                Improvable = true;
                Caption = "路";
                PlacedBlockType = Blocks.Mountain;
                IsSolid = true;
                VisibilityBonus = 0;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                IsImproved = true;
                unimprovedAnimation = animations.Find(item => item.Name == "Mine");
                improvedAnimation = animations.Find(item => item.Name == "Mine");
                CurrentAnimation = improvedAnimation;
                // The road is shown through RoadSprite and RoadDiagonalSprite, which Draw adds, so
                // the feature's own sprite is hidden.
                Sprite.Visible = false;
                Node.ZOrder = 999999990;
                Node.Scale = 1f;
                UpdateState();
                return true;
            }
            return false;
        }

        /// <summary>
        /// These start at -1 so the first Draw builds a sprite. They are not serialized, so after
        /// deserialization they hold 0, but the null check on the sprites still forces a rebuild.
        /// </summary>
        [NonSerializedAttribute]
        private int currentMaskId = -1 ;

        [NonSerializedAttribute]
        private int currentDiagonalMaskId = -1;

        [NonSerializedAttribute]
        public CCSprite RoadSprite;

        [NonSerializedAttribute]
        public CCSprite RoadDiagonalSprite;

        private int GetMaskId()
        {

            // Each side is 1 when the neighbour has a road or lies outside the map, so map edges
            // count as connected. The weights are left 8, bottom 4, right 2, up 1. Example: with
            // roads only to the right and below, away from the edges, the id is 4 + 2 = 6.
            var up = (LocationY + 1) < World.Rows && !MC.Curr.World.CurrentChunk.TileMap[LocationX, LocationY+1].HasRoad ? 0 : 1;
            var right = (LocationX + 1) < World.Columns  && !MC.Curr.World.CurrentChunk.TileMap[LocationX + 1, LocationY].HasRoad ? 0 : 1;
            var bottom = (LocationY - 1) >=0  && !MC.Curr.World.CurrentChunk.TileMap[LocationX, LocationY - 1].HasRoad ? 0 : 1;
            var left = (LocationX - 1) >= 0 && !MC.Curr.World.CurrentChunk.TileMap[LocationX - 1, LocationY].HasRoad ? 0 : 1;
            
            return left * 8 + bottom * 4 + right * 2 + up;
        }
        /// <summary>
        /// A sprite is rebuilt only when the mask changes or the sprite is missing. The diagonal
        /// one is one z-order higher, so it is drawn on top.
        /// </summary>
        internal void Draw(bool redraw = false)
        {
            var id = GetMaskId();
            if (id != currentMaskId || RoadSprite == null)
                {
                currentMaskId = id;
                if (RoadSprite != null)
                {
                    Node.RemoveChild(RoadSprite);
                    RoadSprite = null;
                }
                RoadSprite = new CCSprite(Tiles.CreateOrGetRoadFrame(id).SpriteFrame);
                Node.AddChild(RoadSprite, 99999990);
                currentMaskId = id;
            }
            id = GetDiagonalMaskId();
            if (id != currentDiagonalMaskId || RoadDiagonalSprite == null)
            {
                currentDiagonalMaskId = id;
                if (RoadDiagonalSprite != null)
                {
                    Node.RemoveChild(RoadDiagonalSprite);
                    RoadDiagonalSprite = null;
                }
                RoadDiagonalSprite = new CCSprite(Tiles.CreateOrGetDiagonalRoadFrame(id).SpriteFrame);
                Node.AddChild(RoadDiagonalSprite, 99999991);
                currentDiagonalMaskId = id;
            }
        }

        private int GetDiagonalMaskId()
        {
            try
            {
                // Same rule as GetMaskId but for the corners, weighted bottom-left 8, bottom-right
                // 4, up-right 2, up-left 1. Any exception returns -1, which Draw then passes on as
                // the frame id.
                var upLeft = !(LocationY + 1 >= World.Rows || LocationX - 1 < 0) && !MC.Curr.World.CurrentChunk.TileMap[LocationX - 1, LocationY + 1].HasRoad ? 0 : 1;
                var upRight = !(LocationY + 1 >= World.Rows || LocationX + 1 >= World.Columns) && !MC.Curr.World.CurrentChunk.TileMap[LocationX + 1, LocationY + 1].HasRoad ? 0 : 1;
                var bottomRight = !(LocationX + 1 >= World.Columns || LocationY - 1 < 0) && !MC.Curr.World.CurrentChunk.TileMap[LocationX + 1, LocationY - 1].HasRoad ? 0 : 1;
                var bottomLeft = !(LocationY - 1 < 0 || LocationX - 1 < 0) && !MC.Curr.World.CurrentChunk.TileMap[LocationX - 1, LocationY - 1].HasRoad ? 0 : 1;


                return bottomLeft * 8 + bottomRight * 4 + upRight * 2 + upLeft;
            }catch(Exception)
            {
                return -1;
            }
            
        }

        public override void UpdateState()
        {
            base.UpdateState();

            // When the road is not improved, the gold count is not written here.
            if(IsImproved)
            {
                Yield.Gold.Count = 1;
            }
        }
    }

   
}
