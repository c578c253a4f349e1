/*
 * Fish swims among water tiles and flees from GameCursor. Its LookForDestination handler picks
 * random nearby water tiles as targets. PerformActivity runs only within 600 units of GameCursor;
 * within 64 units it doubles the fish's speed and sends it 3 tiles away. AssignAnimation swaps
 * swim frames only while the fish moves.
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
	public class Fish : FriendlyNPC
	{
		#region Constructors

		public Fish()
		{
			ApplyFallDamage = false;
			IdleSoundFrequency = 5f;
			IdleSoundProbability = 5;
			IdleSoundTimer = IdleSoundFrequency;
			deathSound = "";
			CurrentHoldingItemInHand = new StoneResource();
			InitialHP = CCRandom.GetRandomInt(2, 3);
			HP = InitialHP;
			CanSwim = true;
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IsAnimal = true;
				MaxSpeed = 70f;
				// Drawn at one and a half times its normal size.
				Node.Scale = 1.5f;
				LoadAnimations("Content/Animations/fishanimations.achx");

				walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
				walkRightAnimation = animations.Find(item => item.Name == "WalkRight");

				// The swim animations reuse the walk frames.
				swimLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
				swimRightAnimation = animations.Find(item => item.Name == "WalkRight");

				LookForDestination += new FindPathHandler(Fish_LookForDestination);
				return true;
			}
			return false;
		}

		private void Fish_LookForDestination(object sender, EventArgs e)
		{
			// Tries up to 10 random tiles within ±10 columns and ±4 rows and goes to the first
			// water tile. If none of them is water, no destination is set this time.
			for (int i = 0; i < 10; ++i)
			{
				int locX = LocationX + CCRandom.GetRandomInt(-10, 10);
				int locY = LocationY + CCRandom.GetRandomInt(-4, 4);

				var tileAt = MC.Curr.World.GetTileAt(locX, locY);

				if (tileAt != null && tileAt.TileType == Blocks.Water)
				{
					GoToPoint(locX, locY);
					break;
				}
			}
		}

		#endregion

		public override void PerformActivity(float seconds)
		{
			try
			{
				float cd = CCPoint.Distance(Center, MC.Curr.World.GameCursor.Center);
				if (cd < 600)
				{
					// On first coming within 64 units, the path is dropped and the speed goes to
					// 140. A cursor to the right of the fish sends it 3 tiles left, and one to the
					// left sends it right.
					if (Math.Abs(cd) < 64f && Fleeing == false)
					{
						Fleeing = true;
						MaxSpeed = 140f;
						CurrentPath = null;
						if (MC.Curr.World.GameCursor.Center.X - Center.X > 0)
							GoToPoint(LocationX - 3, LocationY);
						else
							GoToPoint(LocationX + 3, LocationY);
					}
					else if (Math.Abs(cd) >= 64f)
					{
						Fleeing = false;
						MaxSpeed = 70f;
					}
					// Beyond 600 units none of this runs, so the fish stays still.
					base.PerformActivity(seconds);
				}
			}
			catch (global::System.Exception ex)
			{
				MC.Curr.LogException(ex);
			}
		}
		/// <summary>
		/// Only speeds above 4 change the animation, so a slowing fish keeps its last swim frames.
		/// </summary>
		public override void AssignAnimation(float seconds)
		{
			if (VelocityX > 4f)
			{
				CurrentAnimation = swimRightAnimation;
				SingleAnimationPerformed = false;
				IsLoopingAnimation = true;
			}
			else if (VelocityX < -4f)
			{
				CurrentAnimation = swimLeftAnimation;
				SingleAnimationPerformed = false;
				IsLoopingAnimation = true;
			}
		}
	}
}
