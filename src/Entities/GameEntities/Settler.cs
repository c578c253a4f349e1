/*
 * Defines a friendly NPC with 5 HP and 2 moves, whose Initialize sets its caption, high food and
 * tools costs, speed and a single "Settlers" animation for every direction. Each frame,
 * PerformActivity runs the base update and, when CanDoAction allows, stamps LastTimeAction,
 * logging any exception rather than throwing. Private helpers search the world's entities for the
 * nearest attached Door or the nearest free job item and send the settler there. Standing within
 * 32 units of a LumberjackFrame turns the settler into a new Lumberjack bound to that frame.
 * StartJob and CancelJob set and reset DoingAction and ActionPoint together.
 */
using CocosSharp;
using Fenvivel.Utils;
using System;
using System.Xml.Serialization;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Settler : FriendlyNPC
    {

        float timeSinceIdleAnimationChange;


        /// <summary>
        /// Sets the values that do not need Initialize: no fall damage, 5 HP and 2 moves, with
        /// current HP and moves starting at their maximum.
        /// </summary>
        public Settler()
        {
            ApplyFallDamage = false;
            deathSound = "ouch";

            CurrentHoldingItemInHand = new StoneResource();

            InitialHP = 5;
            HP = InitialHP;


            Node.Scale = 0.9f;


            InitialMoves = 2;
            MovesLeft = InitialMoves;

            
        }



        public override bool Initialize()
        {
            // Caption is assigned before base.Initialize, so it stays set even if the base fails
            // and false comes back.
            Caption = "定居者";
            if (base.Initialize())
            {
                // A settler costs 100 food and 10 tools.
                RequiredProduction.Food.RequiredProduction = 100;
                RequiredProduction.Tools.RequiredProduction = 10;

                MaxSpeed = 70;
                // The animation lookups below search what this load fills, so the load comes
                // first.
                LoadAnimations("Content/Animations/entitiesanimations.achx");

                // Walk, idle and swim in both directions all use the "Settlers" entry, so
                // direction and swimming look the same.
                walkLeftAnimation = animations.Find(item => item.Name == "Settlers");

                walkRightAnimation = animations.Find(item => item.Name == "Settlers");

                idleLeftAnimation = animations.Find(item => item.Name == "Settlers");

                idleRightAnimation = animations.Find(item => item.Name == "Settlers");

                swimLeftAnimation = animations.Find(item => item.Name == "Settlers");

                swimRightAnimation = animations.Find(item => item.Name == "Settlers");

                CurrentAnimation = idleLeftAnimation;

                // The handler attached here has an empty body and adds no behaviour when the event
                // fires.
                LookForDestination += new FindPathHandler(Citizen_LookForDestination);
                
                return true;
            }
            return false;
        }

        private void Citizen_LookForDestination(object sender, EventArgs e)
        {

         
        }

        /// <summary>
        /// Records the local time of the last action; it is virtual so derived types can extend
        /// this step.
        /// </summary>
        public virtual void ResolveState()
        {
            LastTimeAction = DateTime.Now;
        }

        public override void PerformActivity(float seconds)
        {
            // Exceptions from the base update or ResolveState are logged via MC.Curr.LogException
            // and not rethrown, so the game loop keeps running.
            try
            {
                base.PerformActivity(seconds);
                
                // ResolveState is reached only when CanDoAction returns true.
                if (CanDoAction())
                    ResolveState();

         
                timeSinceIdleAnimationChange += seconds;
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Picks the closest attached Door by straight-line distance; with 99999 as the starting
        /// distance, no door inside that range means a false result.
        /// </summary>
        private bool GoHomeAction()
        {
            Door closestDoor = null;
            float closestDistance = 99999;
            foreach (var e in MC.Curr.World.CurrentEntities)
            {
                if (e is Door && e.IsAttached)
                {
                    var distance = CCPoint.Distance(Node.Position, e.Node.Position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestDoor = (Door)e;
                    }
                }
            }

            if (closestDoor != null)
            {
                DestinationSet = true;
                // The target column is the door's own tile column, moved left if that neighbour is
                // a non-natural background tile, else right under the same test. Example: door at
                // column 7, column 6 natural, column 8 built background gives 8. GoToPoint
                // receives -1 for the row.
                var locX = Location.GetLocX(closestDoor.Node.PositionX);
                var locY = Location.GetLocY(closestDoor.Node.PositionY);
                var tile = MC.Curr.World.GetTileAt(locX - 1, locY);
                if (tile != null && tile.IsBackground && !tile.IsNatural)
                    locX--;
                else
                {
                    tile = MC.Curr.World.GetTileAt(locX + 1, locY);
                    if (tile != null && tile.IsBackground && !tile.IsNatural)
                        locX++;
                }

                GoToPoint(locX, -1, true);
                return true;
                
            }




            return false;
        }

        /// <summary>
        /// Resets the job state that StartJob and SeekJobs set.
        /// </summary>
        internal void CancelJob()
        {
            
            DestinationSet = false;
            DoingAction = false;
            ActionPoint = CCPoint.Zero;
        }

        /// <summary>
        /// Nearest entity that is a job item and not occupied; none found, or none nearer than
        /// 99999, returns false.
        /// </summary>
        private bool SeekJobs()
        {
            GameEntity closestJob = null;
            float closestDistance = 99999;
            foreach (var e in MC.Curr.World.CurrentEntities)
            {
                if (e.IsJobItem && !e.IsOccupied)
                {
                    var distance = CCPoint.Distance(Node.Position, e.Node.Position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestJob = e;
                    }
                }
            }

            if (closestJob != null)
            {
                // Closer than 32 units, only a LumberjackFrame is taken up; any other job type
                // returns false without moving.
                if (closestDistance < 32)
                {
                    if (closestJob is LumberjackFrame)
                    {
                        // The settler is removed first, then a new Lumberjack occupies the frame,
                        // enters the world at the settler's tile coordinates and is linked back to
                        // the frame through JobItem.
                        MC.Curr.World.RemoveEntity(this);
                        var lj = new Lumberjack();
                        closestJob.Occupy(lj);
                        MC.Curr.World.AddEntity(lj, LocationX, LocationY, false, true);
                        lj.JobItem = closestJob;
                       
                        return true;
                    }
                }

                else
                {
                    // The row is derived from the job's tile. A solid passable tile (not
                    // background) moves it up one index. A background or Void tile steps down one
                    // index, and goes back up only if that lower tile is non-background and
                    // passable. Example: job row 3 on Void, row 2 impassable gives 2. With no tile
                    // the row is unchanged.
                    DestinationSet = true;
                    var locX = Location.GetLocX(closestJob.Node.PositionX);
                    var locY = Location.GetLocY(closestJob.Node.PositionY);
                    var tile = MC.Curr.World.GetTileAt(locX, locY);
                    if (tile != null)
                    {
                        if (!tile.IsBackground && tile.IsPassable)
                            locY++;
                        else if (tile.IsBackground || tile.TileType == Blocks.Void)
                        {
                            locY--;
                            tile = MC.Curr.World.GetTileAt(locX, locY);
                            if (tile != null && !tile.IsBackground && tile.IsPassable)
                                locY++;

                        }
                    }

                    GoToPoint(locX, locY, true);
                    return true;
                }
            }

            return false;
        }
        public override void AssignAnimation(float seconds)
        {
            // Uses the base animation choice unchanged.
            base.AssignAnimation(seconds);

           
           
        }

        /// <summary>
        /// Marks the settler busy at the given point; CancelJob clears both fields again.
        /// </summary>
        internal void StartJob(CocosSharp.CCPoint position)
        {
            DoingAction = true;
            ActionPoint = position;
            
        }
    }

}
