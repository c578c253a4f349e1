/*
 * Defines a friendly NPC with fixed starting stats, which Initialize then finishes by setting its
 * caption, strength, production costs and speed, and by binding every movement animation to the
 * one "Explorer" animation. Each frame, PerformActivity runs the base behaviour, then records the
 * action time when CanDoAction allows, and logs any exception instead of letting it escape. Two
 * private helpers scan all world entities for the nearest attached Door or the nearest unoccupied
 * job item and route toward it. Next to a LumberjackFrame, the job helper swaps this explorer for
 * a new Lumberjack. StartJob and CancelJob set and clear DoingAction and ActionPoint as a pair.
 */
using CocosSharp;
using Fenvivel.Utils;
using System;
using System.Xml.Serialization;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Explorer : FriendlyNPC
    {

        float timeSinceIdleAnimationChange;


        /// <summary>
        /// Sets the values that do not depend on Initialize: no fall damage, 10 HP and 2 moves,
        /// with the current HP and moves starting full.
        /// </summary>
        public Explorer()
        {
            ApplyFallDamage = false;
            deathSound = "ouch";

            CurrentHoldingItemInHand = new StoneResource();

            InitialHP = 10;
            HP = InitialHP;


            Node.Scale = 0.9f;


            InitialMoves = 2;
            MovesLeft = InitialMoves;

            
        }



        public override bool Initialize()
        {
            // Caption is set before base.Initialize, so it is in place even when base
            // initialization fails and false is returned.
            Caption = "开荒者";
            if (base.Initialize())
            {
                Strength = 2;
                IgnoresTerrainCost = true;
                // Food and tools each need 5 units of production.
                RequiredProduction.Food.RequiredProduction = 5;
                RequiredProduction.Tools.RequiredProduction = 5;

                MaxSpeed = 70;
                // The Find calls below search the animations that this load fills, so it must run
                // first.
                LoadAnimations("Content/Animations/entitiesanimations.achx");

                // All six walk, idle and swim animations resolve to the same "Explorer" entry, so
                // facing and swimming do not change the look.
                walkLeftAnimation = animations.Find(item => item.Name == "Explorer");

                walkRightAnimation = animations.Find(item => item.Name == "Explorer");

                idleLeftAnimation = animations.Find(item => item.Name == "Explorer");

                idleRightAnimation = animations.Find(item => item.Name == "Explorer");

                swimLeftAnimation = animations.Find(item => item.Name == "Explorer");

                swimRightAnimation = animations.Find(item => item.Name == "Explorer");

                CurrentAnimation = idleLeftAnimation;

                // The subscribed handler has an empty body, so raising LookForDestination does
                // nothing extra for this type.
                LookForDestination += new FindPathHandler(Citizen_LookForDestination);
                
                return true;
            }
            return false;
        }

        private void Citizen_LookForDestination(object sender, EventArgs e)
        {

         
        }

        /// <summary>
        /// Stamps LastTimeAction with local wall-clock time; it is virtual so subclasses can add
        /// work to the same step.
        /// </summary>
        public virtual void ResolveState()
        {
            LastTimeAction = DateTime.Now;
        }

        public override void PerformActivity(float seconds)
        {
            // Any exception from the base update or from ResolveState is logged through
            // MC.Curr.LogException and swallowed, so one failing entity does not stop the frame.
            try
            {
                base.PerformActivity(seconds);
                
                // ResolveState runs only on frames where CanDoAction returns true.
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
        /// Linear scan for the nearest Door whose IsAttached is true; because the start distance is
        /// 99999, doors at that distance or farther are never chosen, and then the method returns
        /// false.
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
                // The door's pixel position is turned into tile coordinates. The target column
                // prefers the left neighbour if it is a non-natural background tile, then the
                // right one, and otherwise stays on the door's column. Example: door at column 10
                // with column 9 built background gives 9. Only the column is worked out here;
                // GoToPoint gets -1 as the row.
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
        /// Clears exactly the three fields that StartJob and the job search set.
        /// </summary>
        internal void CancelJob()
        {
            
            DestinationSet = false;
            DoingAction = false;
            ActionPoint = CCPoint.Zero;
        }

        /// <summary>
        /// Finds the nearest entity with IsJobItem set and IsOccupied clear, using the same 99999
        /// start distance, so none found returns false.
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
                // Under 32 units the explorer takes the job at once, but only for a
                // LumberjackFrame; other job types this close return false with nothing changed.
                if (closestDistance < 32)
                {
                    if (closestJob is LumberjackFrame)
                    {
                        // Order matters: this explorer leaves the world, the new Lumberjack
                        // occupies the frame, is added at this explorer's LocationX and LocationY,
                        // and then gets its JobItem link.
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
                    // The target row is adjusted from the job's tile. A non-background passable
                    // tile moves the row up by one index. A background or Void tile checks the row
                    // one index lower, and keeps the original row only if that lower tile is
                    // non-background and passable. Example: job at row 5 on background, row 4
                    // passable foreground gives 5, otherwise 4. A missing tile leaves the row
                    // unchanged.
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
            // Adds nothing to the base animation choice.
            base.AssignAnimation(seconds);

           
           
        }

        /// <summary>
        /// Marks the entity as busy at the given point; CancelJob undoes both fields.
        /// </summary>
        internal void StartJob(CocosSharp.CCPoint position)
        {
            DoingAction = true;
            ActionPoint = position;
            
        }
    }

}
