/*
 * Drives a settler that gathers wood in a three-state cycle: find and equip a stone axe, walk to
 * the nearest trunk tile, then dig it. The LookForDestination handler makes a decision only after
 * more than one second has accumulated and no destination is set. At night it heads for the
 * nearest attached door instead. ResolveState dispatches on State, and each step either advances
 * State, starts a walk with GoToPoint, or falls back to FindAxe when digging hits nothing.
 */
using CocosSharp;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities.GameEntities
{
    /// <summary>
    /// A lumberjack entity
    /// </summary>
    [Serializable]
    public class Lumberjack : Settler
    {
        /// <summary>
        /// Time since the last idle animation was changed
        /// </summary>
        private float timeSinceIdleAnimationChange;

        /// <summary>
        /// Current step of the axe, tree and chop cycle; unlike the two timers, it is excluded from
        /// serialization.
        /// </summary>
        [NonSerialized]
        private LumberjackState State;

        /// <summary>
        /// Seconds accumulated by PerformActivity. The destination handler waits for this to exceed
        /// 1 and resets it to 0 only when it actually makes a decision.
        /// </summary>
        private float changeStateTimer;

        /// <summary>
        /// Initializes a new instance of the Lumberjack class
        /// </summary>
        public Lumberjack()
        {
            // Every lumberjack starts by looking for an axe, because chopping digs with the
            // currently selected item.
            State = LumberjackState.FindAxe;
            ApplyFallDamage = false;
            deathSound = "ouch";
            // Starts out holding a stone resource; EquipAxe later selects the axe from the
            // inventory.
            CurrentHoldingItemInHand = new StoneResource();
            InitialHP = CCRandom.GetRandomInt(5, 7);
            HP = InitialHP;
        }

        /// <summary>
        /// Initializes all settler logic
        /// </summary>
        /// <returns>True if operation is successful</returns>
        public override bool Initialize()
        {
            if (base.Initialize())
            {
                //Assign Animations
                MaxSpeed = 70f;
                LoadAnimations("Content/Animations/lumberjackanimations.achx");

                walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
                walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
                idleLeftAnimation = animations.Find(item => item.Name == "Idle");
                idleRightAnimation = animations.Find(item => item.Name == "Idle");
                punchLeftAnimation = animations.Find(item => item.Name == "PunchLeft");
                punchRightAnimation = animations.Find(item => item.Name == "PunchRight");
                swimLeftAnimation = animations.Find(item => item.Name == "SwimLeft");
                swimRightAnimation = animations.Find(item => item.Name == "SwimRight");

                // Hooks the timed decision logic below to the settler's destination search.
                LookForDestination += Citizen_LookForDestination;
                return true;
            }
            return false;
        }

        private void Citizen_LookForDestination(object sender, EventArgs e)
        {
            // Throttles decisions: nothing happens until more than one second has accumulated.
            if (changeStateTimer > 1)
            {
                // While a walk is in progress the timer keeps growing, so the next decision
                // follows as soon as DestinationSet clears.
                if (DestinationSet == false)
                {
                    changeStateTimer = 0;
                    // Night covers hours after 20 and before 5. For example, hour 22 or hour 3
                    // sends the lumberjack home, while hour 20 runs the normal state machine.
                    if (MC.Curr.World.TimeHour > 20 || (MC.Curr.World.TimeHour >= 0 && MC.Curr.World.TimeHour < 5)) //night of the dead
                    {
                        // If no attached door exists this returns false, so the check repeats
                        // after another second.
                        DestinationSet = GoHomeAction();
                    }
                    else
                        ResolveState();
                }
            }
        }
        public override void ResolveState()
        {
            // The base logic runs first and may already set a destination; in that case the state
            // machine is skipped.
            base.ResolveState();
            if (DestinationSet == true)
                return;
            if (State == LumberjackState.FindAxe)
                FindAxe();
            else if (State == LumberjackState.FindTree)
                FindTree();
            else if (State == LumberjackState.ChopTree)
                ChopTree();
        }




        private void ChopTree()
        {
            // Digs at ActionPoint with the selected inventory item, which is normally the axe
            // chosen in FindAxe.
            World.ActionResult result = MC.Curr.World.DoAction(this, ActionTypes.Dig, ActionPoint, Inventory.CurrentItem);
            Punch(ActionPoint);
            // A zero action point or a dig that affects no tile means there is nothing left to
            // chop. Returning to FindAxe re-equips the axe and then searches for the next trunk.
            if (ActionPoint == CCPoint.Zero || result.AffectedTile == null)
            {
                State = LumberjackState.FindAxe;
                CancelJob();
            }
        }

        private void FindAxe()
        {
            // An axe already in the inventory skips the world search and moves straight on to
            // finding a tree.
            if (EquipAxe())
            {
                State = LumberjackState.FindTree;
            }
            else
            {
                GameEntity axe = null;
                // The nearest-match scan starts from a large distance, so any axe closer than
                // 99999 units replaces it.
                float distance = 99999;
                foreach (var item in MC.Curr.World.CurrentEntities)
                {
                    if (item is StoneAxe)
                    {
                        float dist = CCPoint.Distance(Node.Position, item.Node.Position);
                        if (dist < distance)
                        {
                            distance = dist;
                            axe = item;
                        }
                    }
                }

                if (axe != null)
                {
                    // Within 64 units the axe is picked up directly: it is removed from the world,
                    // added to the inventory and selected.
                    if (distance < 64f)
                    {
                        if (!(axe is StoneAxe))
                            return;
                        MC.Curr.World.RemoveEntity(axe);
                        Inventory.AddItem(axe, 1);
                        EquipAxe();
                        State = LumberjackState.FindTree;
                    }
                    else
                    {
                        // Otherwise the lumberjack walks toward the axe at row locY + 1, and State
                        // stays FindAxe, so the pickup is retried on a later decision.
                        DestinationSet = true;
                        timeSinceLastPathfinding = 6f;
                        int locX = Location.GetLocX(axe.Node.PositionX);
                        int locY = Location.GetLocY(axe.Node.PositionY);
                        GoToPoint(locX, locY + 1);
                    }
                }
                else
                {
                    // With no axe anywhere the lumberjack idles, and State stays FindAxe for the
                    // next decision.
                    IsIdle = true;
                }
            }
        }

        private void FindTree()
        {
            Tile tile = null;
            float distance = 99999;
            int treeSearchSize = 64;
            // Scans 128 columns, from 64 left of the lumberjack to 63 right, and rows from 35 to
            // World.Rows - 1, keeping the nearest Trunk tile by node distance.
            for (int x = LocationX - treeSearchSize; x < LocationX + treeSearchSize; x++)
            {
                for (int y = 35; y < World.Rows; y++)
                {
                    Tile t = MC.Curr.World.GetTileAt(x, y);
                    if (t != null)
                    {
                        float dist = CCPoint.Distance(Node.Position, t.Node.Position);
                        if (t.TileType == Blocks.Trunk && dist < distance)
                        {
                            distance = dist;
                            tile = t;
                        }
                    }
                }

            }

            if (tile != null)
            {
                // Within 80 units, chopping starts at the tile's position. A trunk 100 units away
                // instead triggers a walk to its column.
                if (distance < 80f)
                {
                    State = LumberjackState.ChopTree;
                    StartJob(tile.Node.Position);
                }
                else
                {
                    // Only the column is passed to GoToPoint, with -1 as the row, the same call
                    // GoHomeAction makes. If no trunk is found, nothing changes and State stays
                    // FindTree.
                    DestinationSet = true;
                    timeSinceLastPathfinding = 6f;
                    int locX = Location.GetLocX(tile.Node.PositionX);
                    GoToPoint(locX, -1);
                }
            }

        }


        /// <summary>
        /// finds an axe and sets it in players hand
        /// </summary>
        /// <returns></returns>
        private bool EquipAxe()
        {
            // Selects the first inventory item whose type string equals StoneAxe's full type name.
            foreach (var item in Inventory.Items)
            {
                if(item.ItemType == typeof(StoneAxe).ToString())
                {
                    Inventory.SelectItem(item);
                    return true;
                }
            }
            return false;
        }

        #region Settler logic

        /// <summary>
        /// Performs some work
        /// </summary>
        /// <param name="seconds">Time in seconds since last update</param>
        public override void PerformActivity(float seconds)
        {
            // Any exception from the base update is logged here rather than passed on to the
            // caller.
            try
            {
                changeStateTimer += seconds;
                base.PerformActivity(seconds);

                timeSinceIdleAnimationChange += seconds;
            }
            catch (Exception e)
            {
                MC.Curr.LogException(e);
            }
        }







        private bool GoHomeAction()
        {
            Door door = null;
            float distance = 99999;
            foreach (GameEntity b in MC.Curr.World.CurrentEntities)
            {
                // Only doors attached in the world count, and the nearest one by node distance
                // wins.
                if (b is Door && b.IsAttached)
                {
                    float dist = CCPoint.Distance(Node.Position, b.Node.Position);
                    if (dist < distance)
                    {
                        distance = dist;
                        door = (Door)b;
                    }
                }
            }

            if (door != null)
            {
                DestinationSet = true;
                int locX = Location.GetLocX(door.Node.PositionX);
                int locY = Location.GetLocY(door.Node.PositionY);

                // Prefers standing beside the door: the left neighbour if it is a non-natural
                // background tile, otherwise the right one under the same test, and failing both,
                // the door's own column.
                Tile t = MC.Curr.World.GetTileAt(locX - 1, locY);
                if (t != null && t.IsBackground && !t.IsNatural) locX = locX - 1;
                else
                {
                    t = MC.Curr.World.GetTileAt(locX + 1, locY);
                    if (t != null && t.IsBackground && !t.IsNatural) locX = locX + 1;
                }

                // DestinationSet is already true, so the destination handler waits until it clears
                // before deciding again.
                GoToPoint(locX, -1);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Assign an animation to settler
        /// </summary>
        public override void AssignAnimation(float seconds)
        {
            base.AssignAnimation(seconds);
        }

        #endregion
    }
}
