/*
 * Defines a land combat unit with 30 HP, strength 10 and two moves that costs 30 food and 25
 * tools. Each frame PerformActivity runs the base update, stamps the action time when CanDoAction
 * allows, and logs any exception instead of letting it escape. Private helpers pick the nearest
 * attached Door or free job item by straight-line distance and set a tile destination. Standing
 * next to a LumberjackFrame swaps this unit for a new Lumberjack.
 */
using System;
using Fenvivel.ContentRuntime.Animations;
using CocosSharp;
using Fenvivel.Utils;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Knight : FriendlyNPC
    {
        /// <summary>
        /// Seconds accumulated by PerformActivity since the field was created. Nothing in this
        /// class resets it.
        /// </summary>
        float timeSinceIdleAnimationChange = 0.0f;


        public Knight() : base() {
           
            ApplyFallDamage = false;
            deathSound = "ouch";
            CurrentHoldingItemInHand = new StoneResource();
            // HP starts full by copying InitialHP, so the order of these two lines matters.
            // MovesLeft is filled the same way below.
            InitialHP = 30;
            HP = InitialHP;
            Node.Scale = 0.9f;
            InitialMoves = 2;
            MovesLeft = InitialMoves;
        }

        public override bool Initialize()
        {
            Caption = "骑士";
            
            if (base.Initialize())
            {
                // Strength and the production costs are set only on a successful base
                // initialization.
                Strength = 10;
                RequiredProduction.Food.RequiredProduction = 30;
                RequiredProduction.Tools.RequiredProduction = 25;
                
                MaxSpeed = 70;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                // Every movement and idle slot uses the single "Knight" clip, so the sprite never
                // changes with direction or mode.
                walkLeftAnimation = animations.Find(item => item.Name == "Knight");
                walkRightAnimation = animations.Find(item => item.Name == "Knight");
                idleLeftAnimation = animations.Find(item => item.Name == "Knight");
                idleRightAnimation = animations.Find(item => item.Name == "Knight");
                swimLeftAnimation = animations.Find(item => item.Name == "Knight");
                swimRightAnimation = animations.Find(item => item.Name == "Knight");

                CurrentAnimation = idleLeftAnimation;

                // Each successful Initialize call adds the handler again, so calling it twice
                // subscribes twice.
                LookForDestination += Citizen_LookForDestination;
               
                return true;
            }
            return false;
        }

        void Citizen_LookForDestination(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// Records the current time as LastTimeAction. PerformActivity calls it only when
        /// CanDoAction returns true.
        /// </summary>
        public virtual void ResolveState()
        {
            LastTimeAction = DateTime.Now;
        }

        public override void PerformActivity(float seconds)
        {
            // Exceptions from the base update or ResolveState are passed to MC.Curr.LogException
            // and not rethrown, so the frame continues.
            try
            {
                base.PerformActivity(seconds);

                if (CanDoAction())
                    ResolveState();

                timeSinceIdleAnimationChange += seconds;
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }

        }

        bool GoHomeAction()
        {
            Door nearest = null;
            // The starting distance of 99999 acts as a ceiling: a door at that distance or farther
            // is never chosen, and none found makes the method return false.
            float minDist = 99999.0f;

           
            foreach (GameEntity go in MC.Curr.World.CurrentEntities)
            {
                if (go is Door && go.IsAttached)
                {
                    float dist = CCPoint.Distance(Node.Position, go.Node.Position);
                    // The strict comparison keeps the first door met when two are equally close.
                    if (dist < minDist)
                    {
                        minDist = dist;
                        nearest = (Door)go;
                     
                    }
                }
            }
            if (nearest != null)
            {
                DestinationSet = true;
                int locx = Location.GetLocX(nearest.Node.PositionX);
                int locy = Location.GetLocY(nearest.Node.PositionY);
                // The left neighbour of the door is tried first when it is a non-natural
                // background tile, then the right one. If neither qualifies, the door's own column
                // is used.
                Tile tile = MC.Curr.World.GetTileAt(locx - 1, locy);
                if (tile != null && tile.IsBackground && tile.IsNatural == false)
                    locx--;
                else
                {
                    tile = MC.Curr.World.GetTileAt(locx + 1, locy);
                    if (tile != null && tile.IsBackground && tile.IsNatural == false)
                        locx++;
                }
                    GoToPoint(locx, -1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the destination flag, the action flag and the action point together so no stale
        /// job target remains.
        /// </summary>
        internal void CancelJob()
        {
            DestinationSet = false;
            DoingAction = false;
            ActionPoint = CCPoint.Zero;
        }

        bool SeekJobs()
        {
            GameEntity nearest = null;
            float minDist = 99999.0f;

            foreach (GameEntity go in MC.Curr.World.CurrentEntities)
            {
                // Only job items whose IsOccupied is false are considered, with the same 99999
                // ceiling and first-wins tie rule as GoHomeAction.
                if (go.IsJobItem && go.IsOccupied == false)
                {
                    float dist = CCPoint.Distance(Node.Position, go.Node.Position);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        nearest = go;
                       
                    }
                }
            }
            if (nearest != null)
            {
                // Within 32 units the job is taken on the spot. If the nearest item is closer but
                // is not a LumberjackFrame, nothing happens and false is returned.
                if (minDist < 32)
                {
                    if (nearest is LumberjackFrame)//Currently only this job is supported
                    {
                        // This unit leaves the world and a Lumberjack takes its place. It claims
                        // the frame before being added at this unit's LocationX and LocationY,
                        // which are still readable after removal.
                        MC.Curr.World.RemoveEntity(this);
                        Lumberjack lumberjack = new Lumberjack();
                        nearest.Occupy(lumberjack);
                        MC.Curr.World.AddEntity(lumberjack, LocationX, LocationY, false, true);                        
                        lumberjack.JobItem = nearest;
                        return true;
                    }
                }
                else
                {
                    DestinationSet = true;
                    int locx = Location.GetLocX(nearest.Node.PositionX);
                    int locy = Location.GetLocY(nearest.Node.PositionY);
                    // The target row is adjusted from the item's tile. A solid passable tile moves
                    // it up one (y 10 to 11). A background or procedural-grass tile checks the row
                    // below, and if that one is solid and passable it steps back up, ending at 10
                    // again.
                    Tile tile = MC.Curr.World.GetTileAt(locx, locy);
                    if (tile != null)
                        if (tile.IsBackground == false && tile.IsPassable == true)
                        locy++;
                        else if (tile.IsBackground || tile.TileType == Blocks.ProceduralGrass)
                        {
                            locy--;
                            tile = MC.Curr.World.GetTileAt(locx, locy);
                            if (tile != null)
                                if (tile.IsBackground == false && tile.IsPassable == true)
                                    locy++;
                        }
                    GoToPoint(locx, locy);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks the unit busy at the given point. CancelJob undoes both values.
        /// </summary>
        internal void StartJob(CCPoint position)
        {
            DoingAction = true;
            ActionPoint = position;

        }

        public override void AssignAnimation(float seconds)
        {
            base.AssignAnimation(seconds);
        }
    }
}
