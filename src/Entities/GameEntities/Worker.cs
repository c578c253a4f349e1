/*
 * Defines a low-HP land unit that can improve tiles, with two moves and four charges per turn,
 * costing 25 food and 5 tools. PerformActivity runs the base frame, stamps the action time
 * whenever CanDoAction allows, and logs rather than propagates exceptions. Private helpers find
 * the nearest attached Door or unoccupied job item and set a tile destination toward it. Reaching
 * a LumberjackFrame replaces the worker with a Lumberjack.
 */
using System;
using Fenvivel.ContentRuntime.Animations;
using CocosSharp;
using Fenvivel.Utils;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Worker : FriendlyNPC
    {
        /// <summary>
        /// Grows by the elapsed seconds of each PerformActivity call and is never reset in this
        /// class.
        /// </summary>
        float timeSinceIdleAnimationChange = 0.0f;

        public Worker() : base()
        {
          
            // Tile improvement is enabled at construction, before Initialize runs.
            CanImproveTiles = true;
            ApplyFallDamage = false;
            deathSound = "ouch";
            CurrentHoldingItemInHand = new StoneResource();
            InitialHP = 10;
            HP = InitialHP;
            Node.Scale = 0.9f;
            InitialMoves = 2;
            MovesLeft = InitialMoves;
            // Four charges, copied into ChargesLeft, give four improvement actions before the
            // count reaches zero.
            InitialCharges = 4;
            ChargesLeft = InitialCharges;
        }

        public override bool Initialize()
        {
            Caption = "工人";
            
            if (base.Initialize())
            {
                // Production costs are applied only when base initialization succeeds.
                RequiredProduction.Food.RequiredProduction = 25;
                RequiredProduction.Tools.RequiredProduction = 5;

                MaxSpeed = 70;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                // All six animation slots share the "Worker" clip, so direction and movement mode
                // do not change the sprite.
                walkLeftAnimation = animations.Find(item => item.Name == "Worker");
                walkRightAnimation = animations.Find(item => item.Name == "Worker");
                idleLeftAnimation = animations.Find(item => item.Name == "Worker");
                idleRightAnimation = animations.Find(item => item.Name == "Worker");
                swimLeftAnimation = animations.Find(item => item.Name == "Worker");
                swimRightAnimation = animations.Find(item => item.Name == "Worker");

                CurrentAnimation = idleLeftAnimation;

                // Subscription happens once per successful Initialize. A second call adds a
                // duplicate handler.
                LookForDestination += Citizen_LookForDestination;
               
                return true;
            }
            return false;
        }

        void Citizen_LookForDestination(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// Stores DateTime.Now as LastTimeAction. It runs only after CanDoAction returns true.
        /// </summary>
        public virtual void ResolveState()
        {
            LastTimeAction = DateTime.Now;
        }

        public override void PerformActivity(float seconds)
        {
            // Anything thrown by the base update or by ResolveState is logged through
            // MC.Curr.LogException and swallowed, so one bad frame does not stop the loop.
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
            // Doors at 99999 units or beyond can never be selected. With no attached door in range
            // the method returns false and sets no destination.
            float minDist = 99999.0f;

           
            foreach (GameEntity go in MC.Curr.World.CurrentEntities)
            {
                if (go is Door && go.IsAttached)
                {
                    float dist = CCPoint.Distance(Node.Position, go.Node.Position);
                    // Because the test is strict, an equally distant door found later does not
                    // replace the first one.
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
                // The column is shifted to whichever side of the door holds a non-natural
                // background tile, left checked first. Otherwise it stays on the door.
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
        /// Resets the destination, action flag and action point as a set.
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
                // Only unoccupied job items count. The same distance ceiling and tie rule as in
                // GoHomeAction apply.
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
                // Under 32 units the worker takes the job directly. A close item that is not a
                // LumberjackFrame leads to a false return with no movement.
                if (minDist < 32)
                {
                    if (nearest is LumberjackFrame)//Currently only this job is supported
                    {
                        // The worker is removed first. The new Lumberjack occupies the frame and
                        // is then placed at the worker's last LocationX and LocationY.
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
                    // From the item's row: a solid passable tile raises the target by one. A
                    // background or procedural-grass tile looks one row lower, and if that row is
                    // solid and passable it moves back up, so y 10 ends at 10. Otherwise it ends
                    // at 9.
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
        /// Flags the worker as busy at the given point. CancelJob clears both.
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
