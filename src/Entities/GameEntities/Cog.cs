/*
 * Defines a sea-only carrier unit. It starts with 20 HP, strength 10 and three moves a turn,
 * cannot walk, and requires a coast and a Harbor. The constructor fixes its stats. Initialize
 * loads the ship animations only after base setup succeeds. AssignAnimation then switches between
 * the left and right ship clips according to horizontal velocity.
 */
using System;
using Fenvivel.ContentRuntime.Animations;
using CocosSharp;
using Fenvivel.Utils;

namespace Fenvivel.Entities.GameEntities
{
    [Serializable]
    public class Cog : FriendlyNPC
    {
        public float DestRotation { get; private set; }

        public Cog() : base()
        {
            ApplyFallDamage = false;
            IdleSoundFrequency = 5;
            IdleSoundProbability = 5;
            // Starts the idle-sound countdown at the full interval. It must follow the frequency
            // assignment above so it picks up 5.
            IdleSoundTimer = IdleSoundFrequency;
            deathSound = "";
            CurrentHoldingItemInHand = new StoneResource();
            
            InitialHP = 20;
            // Current HP copies InitialHP, so this line has to stay after the assignment above.
            // Moves are filled the same way two lines below.
            HP = InitialHP;
            Strength = 10;
            InitialMoves = 3;
            MovesLeft = InitialMoves;
            Node.Scale = 1f;
            
            CanSwim = true;
            CanWalk = false;
            CoastRequired = true;
            BuildingRequired = typeof(Harbor);
        }

        public override bool Initialize()
        {
            // Caption is assigned before base.Initialize, so it is in place even when
            // initialization fails and false is returned.
            Caption = "轮齿";

            if (base.Initialize())
            {
                IsCarrier = true;
                IsAnimal = false;
                MaxSpeed = 60;
                LoadAnimations("Content/Animations/entitiesanimations.achx");
                walkLeftAnimation = animations.Find(item => item.Name == "ShipLeft");
                walkRightAnimation = animations.Find(item => item.Name == "ShipRight");
                // Walk and swim slots point to the same ship clips, so the unit looks like a ship
                // whichever movement mode the base class uses.
                swimLeftAnimation = animations.Find(item => item.Name == "ShipLeft");
                swimRightAnimation = animations.Find(item => item.Name == "ShipRight");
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
            // Velocities between -4 and 4 leave the current clip untouched. At VelocityX 3 nothing
            // changes, so a slowing ship keeps facing its last direction. base.AssignAnimation is
            // not called here.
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
