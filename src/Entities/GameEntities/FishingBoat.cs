/*
 * Defines a one-hit fishing boat carrier that swims but cannot walk, needs a coast and a Harbor,
 * and has two moves and a single charge per turn. The constructor sets these stats. Initialize
 * adds its timber and tools cost and loads its boat clips once base setup succeeds.
 * AssignAnimation faces it left or right by horizontal speed.
 */
using System;
using Fenvivel.ContentRuntime.Animations;
using CocosSharp;
using Fenvivel.Utils;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class FishingBoat : FriendlyNPC
    {
        public float DestRotation { get; private set; }

        public FishingBoat() : base()
        {
            ApplyFallDamage = false;
            IdleSoundFrequency = 5;
            IdleSoundProbability = 5;
            // The idle-sound timer begins at the full interval of 5, which is why it is assigned
            // after IdleSoundFrequency.
            IdleSoundTimer = IdleSoundFrequency;
            deathSound = "";
            CurrentHoldingItemInHand = new StoneResource();
            // With InitialHP 1, any damage of at least 1 point brings the boat to zero.
            InitialHP = 1;
            HP = InitialHP;
            CoastRequired = true;
            BuildingRequired = typeof(Harbor);
            
            InitialMoves = 2;
            MovesLeft = InitialMoves;
            Node.Scale = 1f;
            // One charge, refilled from InitialCharges, so the boat can spend its action once
            // before ChargesLeft hits zero.
            InitialCharges = 1;
            ChargesLeft = InitialCharges;
            CanSwim = true;
            CanWalk = false;

        }

        public override bool Initialize()
        {
            // Set ahead of base.Initialize, so the caption exists even when the method returns
            // false.
            Caption = "渔船";

            if (base.Initialize())
            {
                // Costs are written only when base initialization succeeds: 25 timber and 10
                // tools.
                RequiredProduction.Timber.RequiredProduction = 25;

                RequiredProduction.Tools.RequiredProduction = 10;

                IsCarrier = true;
                IsAnimal = false;
                MaxSpeed = 60;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                walkLeftAnimation = animations.Find(item => item.Name == "FishingBoatLeft");
                walkRightAnimation = animations.Find(item => item.Name == "FishingBoatRight");
                // Walk and swim use the same boat clips, so the sprite does not change between
                // movement modes.
                swimLeftAnimation = animations.Find(item => item.Name == "FishingBoatLeft");
                swimRightAnimation = animations.Find(item => item.Name == "FishingBoatRight");
                CurrentAnimation = swimRightAnimation;

                return true;
            }
            return false;
        }

        public override void PerformActivity(float seconds)
        {
            base.PerformActivity(seconds);           
            
        }

        public override void AssignAnimation(float seconds)
        {
            // Values from -4 to 4 fall in a dead zone that keeps the current clip. For example, -2
            // leaves a right-facing boat facing right. The base animation logic is not invoked.
            if (VelocityX > 4)
            {
                CurrentAnimation = swimRightAnimation;
                SingleAnimationPerformed = false;
                IsLoopingAnimation = true;
            }
            else if (VelocityX < -4)
            {
                CurrentAnimation = swimLeftAnimation;
                SingleAnimationPerformed = false;
                IsLoopingAnimation = true;
            }
        }
    }
}
