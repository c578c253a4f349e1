/*
 * Drives a hostile unit. When its LookForDestination event fires, it first tries to path toward
 * MC.Curr.World.GameCursor and falls back to WanderAround only when that fails. Initialize loads
 * the walk and punch animations and hooks that event, so an enemy that was never initialized never
 * seeks. Each frame PerformActivity runs the base activity and then picks an animation from
 * horizontal velocity, but only while the game is playing and the node is visible. Dig and CanDig
 * let callers switch the enemy to a punch animation facing the dig point when it is close enough.
 */
using System;
using Fenvivel.Utils;

namespace Fenvivel.Entities
{
    [Serializable]
    public class Enemy : UnitEntity
    {
        public bool IsDigging { get; set; }

        public GameEntity CurrentHoldingItemInHand { get; set; }

        public Enemy()
        {
            // Set in the constructor, so every enemy holds a StoneResource even before Initialize
            // runs.
            CurrentHoldingItemInHand = new GameEntities.StoneResource();
        }

        public override bool Initialize()
        {
            if (base.Initialize())
            {
                // Clearing the destination makes the first LookForDestination event choose a
                // target from scratch.
                Destination = null;
                LoadAnimations("Content/Animations/playeranimations.achx");
                walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
                walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
                punchLeftAnimation = animations.Find(item => item.Name == "PunchLeft");
                punchRightAnimation = animations.Find(item => item.Name == "PunchRight");

                // 99999999 puts enemies above item entities at 9999999 and below Fire at
                // 999999998.
                Node.ZOrder = 99999999;

                Node.Scale = 3.70f;

                // Subscribed only after base initialization succeeds; calling Initialize twice
                // would add the handler twice.
                LookForDestination += Enemy_LookForDestination;

                return true;
            }
            return false;
        }

        public override void PerformActivity(float seconds)
        {
            try
            {
                // Both early returns skip the base activity as well as the animation, so a paused
                // or hidden enemy is frozen.
                if (!GameController.Scene.GamePlaying)
                    return;

                if (!Node.Visible)
                    return;

                base.PerformActivity(seconds);
                AssignAnimation(seconds);
            }
            catch (Exception e)
            {
                // Exceptions from the base activity or the animation are logged and swallowed, so
                // the caller never sees them.
                MC.Curr.LogException(e);
            }
        }

        private void Enemy_LookForDestination(object sender, EventArgs e)
        {
            bool found = SearchForPlayer();

            if (!found)
            {
                WanderAround();
            }
        }

        /// <summary>
        /// Returns true when a non-empty path was produced, or when there is no path but the target
        /// is fewer than 10 columns away. When DestinationSet is already true, or the cursor is out
        /// of range, it returns false, and the handler then wanders instead.
        /// </summary>
        private bool SearchForPlayer()
        {

            bool foundPlayer = false;

            var cursor = MC.Curr.World.GameCursor;
            float distanceX = System.Math.Abs(cursor.Node.PositionX - Node.PositionX);
            float distanceY = System.Math.Abs(cursor.Node.PositionY - Node.PositionY);

            // The 600 limit is checked separately on each axis of the node positions, so the range
            // is a square. For example, a cursor 500 right and 550 up is in range, but one 650
            // right is not.
            if (distanceX < 600 && distanceY < 600 && !DestinationSet)
            {
                DestinationSet = true;
                // Node positions are converted to location coordinates before pathing, so the
                // later 10-column check is in location units.
                int x = Location.GetLocX(cursor.Node.PositionX);
                int y = Location.GetLocY(cursor.Node.PositionY);
                GoToPoint(x, y, false);

                if (CurrentPath == null || CurrentPath.Count == 0)
                {
                    // With no path, a target within 10 columns is taken as the destination
                    // directly.
                    if (System.Math.Abs(x - LocationX) < 10)
                    {
                        Destination = new Location(x, y);
                        foundPlayer = true;
                    }
                    else
                    {
                        foundPlayer = false;
                    }
                }
                else
                {
                    foundPlayer = true;
                }
            }
            return foundPlayer;
        }

        public override void AssignAnimation(float seconds)
        {
            // The ±4 band keeps tiny drift from triggering a walk cycle. A VelocityX of 3 shows
            // idle facing CurrentFacingDir, while 5 walks right.
            if (VelocityX > 4)
            {
                CurrentAnimation = walkRightAnimation;
                IsLoopingAnimation = true;
            }
            else if (VelocityX < -4)
            {
                CurrentAnimation = walkLeftAnimation;
                IsLoopingAnimation = true;
            }
            else
            {
                IsLoopingAnimation = false;
                if (CurrentFacingDir == Direction.Right)
                    CurrentAnimation = idleRightAnimation;
                else
                    CurrentAnimation = idleLeftAnimation;
            }
        }

        /// <summary>
        /// Equal X values pick the right punch. The animation loops until something else replaces
        /// it.
        /// </summary>
        internal void Dig(CocosSharp.CCPoint digPoint)
        {
            IsDigging = true;
            if (digPoint.X < this.Node.PositionX)
                this.CurrentAnimation = punchLeftAnimation;
            else
                this.CurrentAnimation = punchRightAnimation;
            IsLoopingAnimation = true;
        }

        internal bool CanDig(CocosSharp.CCPoint digPoint)
        {
            float distance = CocosSharp.CCPoint.Distance(digPoint, this.Node.Position);
            // Dividing by 32 and comparing with 1.5 means the distance must be under 48. A
            // distance of 40 gives 1.25 and returns true, while 50 gives about 1.56 and returns
            // false.
            return distance / 32f < 1.5f;
        }
    }
}
