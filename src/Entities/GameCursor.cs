/*
 * Chooses and updates the animations, stats and spawn point of a unit entity that loads its
 * animations from the player animation file and starts with GConst.InitialPlayerHP hit points.
 * Initialize loads the animation set once and looks up each named clip. Spawn resets combat state
 * and waits until a chunk is loaded before placing the unit. On each frame, PerformActivity lets
 * the base class move the unit and then AssignAnimation picks a clip from the resulting flags and
 * velocity. The clip choice depends on whether the scene is playing and on the controller type in
 * the options.
 */
using System;
using Microsoft.Xna.Framework;
using Fenvivel.ContentRuntime.Animations;
using CocosSharp;
using Fenvivel.Utils;
using System.Threading.Tasks;
using real = System.Single;
using Fenvivel.Entities.UI;

namespace Fenvivel.Entities
{
    /// <summary>
    /// Most animation fields used here (idle, walk, punch, swim) are inherited and only assigned in
    /// Initialize; the five below belong to this class alone.
    /// </summary>
    [Serializable]
    public class GameCursor : UnitEntity
    {
        Animation jumpLeftAnimation;
        Animation jumpRightAnimation;
        Animation hitLeftAnimation;
        Animation hitRightAnimation;
        Animation climbAnimation;

        public GameCursor() : base()
        {

        }

        public override bool Initialize()
        {
            // When the base initialization fails, nothing below runs and false is returned, so no
            // animation field is assigned.
            if (base.Initialize())
            {
                ToRemove = false;

                // The file has to be loaded first, because every Find below searches the list it
                // fills.
                LoadAnimations("Content/Animations/playeranimations.achx");

                // Both idle fields get the same "Idle" clip, so the idle animation looks the same
                // whichever way the unit faces.
                idleLeftAnimation = animations.Find(item => item.Name == "Idle");
                idleRightAnimation = animations.Find(item => item.Name == "Idle");
                walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
                walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
                punchLeftAnimation = animations.Find(item => item.Name == "PunchLeft");
                punchRightAnimation = animations.Find(item => item.Name == "PunchRight");
                jumpLeftAnimation = animations.Find(item => item.Name == "JumpLeft");
                jumpRightAnimation = animations.Find(item => item.Name == "JumpRight");
                hitLeftAnimation = animations.Find(item => item.Name == "HitLeft");
                hitRightAnimation = animations.Find(item => item.Name == "HitRight");
                climbAnimation = animations.Find(item => item.Name == "Climb");
                swimLeftAnimation = animations.Find(item => item.Name == "SwimLeft");
                swimRightAnimation = animations.Find(item => item.Name == "SwimRight");

                // The very high ZOrder draws this node over nodes with a lower ZOrder; it stays
                // hidden until other code makes it visible.
                Node.ZOrder = 999999999;
                Node.Scale = 1;
                Node.Visible = false;
                MaxSpeed = 120;
                hitSound = "ouch";
                return true;
            }
            return false;
        }

        internal override void Hit(UnitEntity enemy, GameEntity weapon = null, bool playHitSound = true)
        {
            base.Hit(enemy, weapon, playHitSound);
        }

        /// <summary>
        /// Resets punch, hit, HP and movement, then blocks until the chunk it asks for is loaded,
        /// and only then places the unit at 21, 21.
        /// </summary>
        public void Spawn()
        {
            IsPunching = false;
            IsHit = false;
            // AssignAnimation returns at once while the scene is not playing, so during a spawn
            // outside gameplay this call leaves the current clip unchanged.
            AssignAnimation(0);
            InitialHP = GConst.InitialPlayerHP;
            HP = InitialHP;
            Stop();
            Chunk chunk = null;
            while(true)
            {
                chunk = MC.Curr.World.GetChunkAt(32);
                if (chunk != null && chunk.ChunkLoaded)
                {
                    SetLoc(21, 21);
                    break;
                }
                else
                {
                    if (chunk != null && chunk.ChunkLoaded == false)
                    {
                        // A chunk that is not yet loaded is asked to reload. The loop then polls
                        // again every 100 ms, also while the chunk does not exist yet.
                        chunk.Reload(false);
                    }
                    // Wait blocks the calling thread, so Spawn does not return until the chunk
                    // loads.
                    Task.Delay(100).Wait();
                }
            }
        }
        
        public override void PerformActivity(real seconds)
        {
            // The base runs first so that velocity and state flags are current when the clip is
            // chosen with the same elapsed seconds.
            base.PerformActivity(seconds);
            AssignAnimation(seconds);
        }

        /// <summary>
        /// Maps each direction to the one diagonally or straight opposite it through the centre;
        /// Center and any value not listed map to Center.
        /// </summary>
        private Direction GetOppositeDirection(Direction dir)
        {
            switch(dir)
            {
                case Direction.BottomLeft:
                    return Direction.TopRight;
                case Direction.Bottom:
                    return Direction.Top;
                case Direction.BottomRight:
                    return Direction.TopLeft;
                case Direction.Left:
                    return Direction.Right;
                case Direction.Center:
                    return Direction.Center;
                case Direction.Right:
                    return Direction.Left;
                case Direction.TopLeft:
                    return Direction.BottomRight;
                case Direction.Top:
                    return Direction.Bottom;
                case Direction.TopRight:
                    return Direction.BottomLeft;
                default:
                    return Direction.Center;
            }
        }

        public override void PerformJump()
        {
            base.PerformJump();
            // Passing 0 switches the clip right away without advancing the punch timer or the idle
            // time.
            AssignAnimation(0);
        }
        /// <summary>
        /// Checks states in a fixed priority: hit, climbing, punching, walking right, walking left,
        /// long idle, then short idle; only the first matching branch runs.
        /// </summary>
        public override void AssignAnimation(real seconds)
        {
            if (!GameController.Scene.GamePlaying)
                return;
            // With a DPad, minMovement becomes 0 and the distance check is skipped. For example,
            // VelocityX 3 starts the right walk with a DPad, but with other controllers it stays
            // idle because 3 is not above 5.
            var calibrate = MC.Curr.Options.ControllerType == ControllerType.DPad;
            var minMovement = 5f;
            if (calibrate)
                minMovement = 0;

            //hit animation
            if (IsHit)
            {
                if (CurrentFacingDir == Direction.Left)
                    CurrentAnimation = hitLeftAnimation;
                else
                    CurrentAnimation = hitRightAnimation;
                idleTime = 0;
            }
            else if (IsClimbing)
            {
                CurrentAnimation = climbAnimation;
                // The climb clip loops only while there is vertical speed, so it freezes on its
                // current frame when the unit stops on the climb.
                if (Math.Abs(VelocityY) > 0)
                    IsLoopingAnimation = true;
                else
                    IsLoopingAnimation = false;
                idleTime = 0;
            }
            else if (IsPunching)
            {
                if (CurrentFacingDir == Direction.Left)
                    CurrentAnimation = punchLeftAnimation;
                else
                    CurrentAnimation = punchRightAnimation;
                // The timer counts down by the elapsed seconds. Starting from 0.3 with 0.2 per
                // frame it goes to 0.1 and then -0.1, and on that second frame punching ends.
                punchAnimationTimer -= seconds;
                if (punchAnimationTimer < 0)
                    IsPunching = false;
                idleTime = 0;
            }
            //walking animation
            else if (VelocityX > minMovement && (DistanceTravelledLastSecond > 5 || calibrate))
            {
                CurrentFacingDir = Direction.Right;
                CurrentAnimation = walkRightAnimation;
                IsLoopingAnimation = true;
                idleTime = 0;
                // Only the right-walk branch marks the Moving tutorial step as done.
                MC.Curr.Tutorial.CompleteStep(TutorialStepName.Moving);

            }
            else if (VelocityX < -minMovement && (DistanceTravelledLastSecond > 5 || calibrate))
            {
                CurrentFacingDir = Direction.Left;
                CurrentAnimation = walkLeftAnimation;
                IsLoopingAnimation = true;
                idleTime = 0;

            }
            else if (idleTime > 1)
            {
                IsLoopingAnimation = true;
                CurrentAnimation = idleLeftAnimation;

            }
            //idles standing (without animation)
            else
            {
                // While standing, the walk clip for the current facing is shown without looping,
                // so it holds still until the idle clip takes over.
                idleTime += seconds;
                IsLoopingAnimation = false;
                if (CurrentFacingDir == Direction.Right)
                    CurrentAnimation = walkRightAnimation;
                else
                    CurrentAnimation = walkLeftAnimation;
            }
        }

        internal void Save()
        {
            // The node is not saved, so its tile goes into the location fields that Reload reads.
            locationX = LocationX;
            locationY = LocationY;
        }

        /// <summary>
        /// Clears the equipped item and hides the node that shows it.
        /// </summary>
        internal void UnEquip()
        {
            EquipedItem = null;
            equippedNode.Visible = false;
        }
    }
}
