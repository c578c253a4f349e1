/*
 * Zombie is an enemy that uses the base enemy movement and strikes GameCursor when close. On each
 * PerformActivity call the goUnderground flag picks one of two modes. In the first it behaves
 * normally, but only within 600 units of GameCursor. In the second it sinks below other nodes
 * until it is removed from the world. AttackPlayerIfNear limits checks to one per second or so.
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
	public class Zombie : Enemy
	{
		#region Properties

		/// <summary>
		/// Latched once set and cleared only just before removal.
		/// </summary>
		private bool goUnderground;

		#endregion

		#region Constructors

		public Zombie()
		{
			IdleSoundProbability = 5;
			IdleSoundFrequency = 5f;
			IdleSoundTimer = IdleSoundFrequency;
			deathSound = "163440__under7dude__zombie-1";
			CurrentHoldingItemInHand = new StoneResource();
			InitialHP = CCRandom.GetRandomInt(5, 10);
			HP = InitialHP;
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IdleSound.Add("189281__huminaatio__zombie-breathing");
				MaxSpeed = 70f;

				LoadAnimations("Content/Animations/zombieanimations.achx");

				walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
				walkRightAnimation = animations.Find(item => item.Name == "WalkRight");

				// The walk frames double as idle frames.
				idleLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
				idleRightAnimation = animations.Find(item => item.Name == "WalkRight");

				return true;
			}
			return false;
		}

		#endregion

		public override void PerformActivity(float seconds)
		{
			try
			{
				// Nothing happens while the game is not playing.
				if (!GameController.Scene.GamePlaying)
					return;
				if (!goUnderground)
				{
					var tileAt = MC.Curr.World.GetTileAt(LocationX, LocationY);
					// Sinking starts on an air tile with light above 80, at LocationY 35 or more,
					// and between hours 5 and 20 inclusive.
					if (tileAt != null && tileAt.TileType == Blocks.Air
					&& MC.Curr.World.GetLightAt(LocationX, LocationY).LightValue > 80
					&& LocationY >= 35 && MC.Curr.World.TimeHour >= 5 && MC.Curr.World.TimeHour <= 20)
					{
						goUnderground = true;
					}
				}

				if (!goUnderground)
				{
					// A huge ZOrder draws the active zombie on top. Sinking switches it to -300.
					Node.ZOrder = 999999999;
					goUnderground = false;
					if (CCPoint.Distance(Center, MC.Curr.World.GameCursor.Center) < 600)
					{
						base.PerformActivity(seconds);
						AttackPlayerIfNear(seconds);
					}
				}
				// Checked after the decision above, so sinking begins the same call.
				if (goUnderground)
				{
					Node.ZOrder = -300;
					var tile = MC.Curr.World.GetTileAt(locationX, LocationY - 1);
					// It moves down 5 units per second over mountain or grassland while PositionY
					// stays above 1120. A 0.1 s frame gives 0.5 units. When either check fails, it
					// is removed.
					if (tile != null
					&& (tile.TileType == Blocks.Mountain || tile.TileType == Blocks.GrassLand)
					&& (1120f < Node.PositionY))
					{
						Node.PositionY -= (seconds * 5);
					}
					else
					{
						goUnderground = false;
						MC.Curr.World.RemoveEntity(this);
					}
				}
			}
			catch (global::System.Exception ex)
			{
				MC.Curr.LogException(ex);
			}
		}

		/// <summary>
		/// The cooldown resets on every check, even when nothing is hit. Distances are measured to
		/// points 16 units above and below GameCursor's centre. Within 16 of either point the hit
		/// lands directly; within 45, only if CanReach allows it.
		/// </summary>
		private void AttackPlayerIfNear(float seconds)
		{
			if (timeSinceLastAttack > 1f)
			{
				timeSinceLastAttack = 0;
				float dA = CCPoint.Distance(Center, MC.Curr.World.GameCursor.Center - new CCPoint(0, 16f));
				float dB = CCPoint.Distance(Center, MC.Curr.World.GameCursor.Center + new CCPoint(0, 16f));
				if (dA < 45f || dB < 45f)
				{
					var p = new Location(MC.Curr.World.GameCursor.Node.Position);

					if (dB < 16f || dA < 16f
					|| CanReach(Node.Position, p))
						MC.Curr.World.GameCursor.Hit(this, null, true);
				}
			}
			// Added after the check, so the first check comes only after more than a second has
			// built up.
			timeSinceLastAttack += seconds;
		}
	}
}
