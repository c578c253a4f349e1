/*
 * Chicken wanders as a friendly animal, walks to takeable leaves and pecks them, and sometimes
 * lays an egg. Initialize picks a white or black look, loads the matching animations and hooks
 * Chicken_LookForDestination to LookForDestination. That handler calls SearchForLeafes, which
 * either starts a peck by setting isPecking and peckingEntity or paths toward a leaf.
 * PerformActivity ends a peck after 3 seconds and removes the leaf. AssignAnimation reads the same
 * isPecking flag to choose peck or idle frames.
 */
using CocosSharp;
using Fenvivel.ContentRuntime;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Entities;
using Fenvivel.Utils;
using System;

namespace Fenvivel.Entities.GameEntities
{
	[global::System.Serializable]
	public class Chicken : FriendlyNPC
	{
		#region Properties

		/// <summary>
		/// Stays null until Initialize rolls a colour, so a value set before Initialize is kept.
		/// </summary>
		private ChickenType? Type = null;
		protected Animation peckLeftAnimation;
		protected Animation peckRightAnimation;

		private bool isPecking;

		/// <summary>
		/// Grows in PerformActivity and is reset by AssignAnimation when the idle coin flip
		/// happens.
		/// </summary>
		private float timeSinceIdleAnimationChange;

		/// <summary>
		/// The leaf being pecked. While it is non-null the random idle flip is skipped, and it is
		/// removed from the world when the peck ends.
		/// </summary>
		GameEntity peckingEntity;

		private float peckingTimer = 0;
		/// <summary>
		/// Starts above the 60-second egg gap so the first egg is not held back.
		/// </summary>
		private float timeSinceLastEgg = 61;

		#endregion

		#region Constructors

		public Chicken()
		{
			ApplyFallDamage = false;
			IdleSoundFrequency = 5f;
			IdleSoundProbability = 5;
			IdleSoundTimer = IdleSoundFrequency;
			deathSound = "316921__rudmer-rotteveel__chicken-alarm-call-full-with-occasional-bird-sound";
			CurrentHoldingItemInHand = new StoneResource();
			InitialHP = CCRandom.GetRandomInt(2, 3);
			HP = InitialHP;
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IdleSound.Add("233093__jarredgibb__chicken-buck-96khz");
				IdleSound.Add("chickenidle2");
				JumpVelocity = 250;
				FallingAcceleration = -500f;
				IsAnimal = true;
				MaxSpeed = 70f;
				// Roughly three chickens in four come out white from the 0–100 roll.
				if (Type == null)
					if (CCRandom.GetRandomInt(0, 100) < 75)
						Type = ChickenType.White;
					else
						Type = ChickenType.Black;
				if (Type == ChickenType.Black)
					LoadAnimations("Content/Animations/chickenanimations.achx");
				else
					if (Type == ChickenType.White)
					LoadAnimations("Content/Animations/whitechickenanimations.achx");

				walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
				walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
				peckLeftAnimation = animations.Find(item => item.Name == "PeckLeft");
				peckRightAnimation = animations.Find(item => item.Name == "PeckRight");
				idleLeftAnimation = animations.Find(item => item.Name == "IdleLeft");
				idleRightAnimation = animations.Find(item => item.Name == "IdleRight");
				// The handler is added on each successful Initialize, so calling Initialize twice
				// would run it twice per event.
				LookForDestination += new FindPathHandler(Chicken_LookForDestination);
				return true;
			}
			return false;
		}

		private void Chicken_LookForDestination(object sender, EventArgs e)
		{
			// Leaves come first. The chicken wanders only when no takeable leaf exists anywhere in
			// the world.
			if (!SearchForLeafes())
				WanderAround();
		}
		#endregion

		public override void PerformActivity(float seconds)
		{
			try
			{
				// Movement from the base class runs only within 600 units of GameCursor, but the
				// peck timer and egg logic below run at any distance.
				if (CCPoint.Distance(Center, MC.Curr.World.GameCursor.Center) < 600)
					base.PerformActivity(seconds);
				if (isPecking)
				{
					peckingTimer += seconds;
					// After more than 3 seconds the peck ends. Clearing DestinationSet lets the
					// next search path again. A random idle peck, with no leaf, also ends here.
					if (peckingTimer > 3)
					{
						isPecking = false;
						DestinationSet = false;
						peckingTimer = 0;
						if (peckingEntity != null)
						{
							MC.Curr.World.RemoveEntity(peckingEntity);
							peckingEntity = null;
						}
					}
				}
				// An egg needs all of these: an idle chicken, an hour strictly between 5 and 6,
				// more than 60 seconds since the last egg, and about a 5% roll on this call.
				if (IsIdle && MC.Curr.World.TimeHour > 5f && MC.Curr.World.TimeHour < 6f && timeSinceLastEgg > 60 && CCRandom.GetRandomInt(0, 100) < 5)
				{
					timeSinceLastEgg = 0;
					var egg = new Egg();
					MC.Curr.World.AddEntity(egg, LocationX, LocationY);
					MC.Curr.PlaySound("mypop", MC.Curr.GetVolumeRelatedToPlayer(Center));
				}
				timeSinceIdleAnimationChange += seconds;
				timeSinceLastEgg += seconds;
			}
			catch (global::System.Exception ex)
			{
				MC.Curr.LogException(ex);
			}
		}
		/// <summary>
		/// Scans every entity and returns true if any takeable leaf exists, even a far one. A leaf
		/// within 32 units on both axes starts a peck, and only the first such leaf is taken
		/// because isPecking is then set. Otherwise, if no destination is set, the chicken paths to
		/// that leaf's column. Example: dx 20 and dy 10 gives a peck; dx 40 gives a walk.
		/// </summary>
		private bool SearchForLeafes()
		{
			bool foundLeaves = false;
			foreach (var e in MC.Curr.World.CurrentEntities)
			{
				if (e is Leaf && e.IsTakeable)
				{
					foundLeaves = true;
					float dx = Math.Abs(e.Node.PositionX - Node.PositionX);
					float dy = Math.Abs(e.Node.PositionY - Node.PositionY);
					if (dx < 32f && dy < 32f)
					{
						if (!isPecking)
						{
							peckingTimer = 0;
							isPecking = true;
							peckingEntity = e;
						}
					}
					else if (!DestinationSet)
					{
						DestinationSet = true;
						// Turns the leaf's pixel X into a column for GoToPoint.
						int c = Location.GetLocX(e.Node.PositionX);
						GoToPoint(c, -1);
					}
				}
			}
			return foundLeaves;
		}
		/// <summary>
		/// A speed above 4 either way picks a walk animation. Slower idle chickens get peck or idle
		/// frames for their facing. A slow chicken that is not idle keeps its current animation.
		/// </summary>
		public override void AssignAnimation(float seconds)
		{
			if (VelocityX > 4f)
			{
				CurrentAnimation = walkRightAnimation;
				IsLoopingAnimation = true;
			}
			else if (VelocityX < -4f)
			{
				CurrentAnimation = walkLeftAnimation;
				IsLoopingAnimation = true;
			}
			else
				if (IsIdle)
			{
				IsLoopingAnimation = true;

				// Every 10 seconds of idling, a coin flip chooses between the pecking and the
				// plain idle animation, unless a leaf is being pecked.
				if (timeSinceIdleAnimationChange > 10 && peckingEntity == null)
				{
					timeSinceIdleAnimationChange = 0;
					if (CCRandom.GetRandomInt(0, 100) < 50)
						isPecking = true;
					else
						isPecking = false;
				}
				// isPecking may come from a leaf or from the coin flip above.
				if (isPecking)
				{

					if (CurrentFacingDir == Direction.Right)
					{
						CurrentAnimation = peckRightAnimation;
					}
					else
					{
						CurrentAnimation = peckLeftAnimation;
					}
				}
				else
				{

					if (CurrentFacingDir == Direction.Right)
					{
						CurrentAnimation = idleRightAnimation;
					}
					else
					{
						CurrentAnimation = idleLeftAnimation;
					}
				}
			}
		}
	}
}
