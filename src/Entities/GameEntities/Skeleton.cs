/*
 * Skeleton is an enlarged enemy that follows the base enemy behaviour and strikes GameCursor when
 * close. Under certain conditions it starts to sink, drawn behind other nodes, and is removed when
 * it can sink no further. The goUnderground flag chooses between these two modes on each
 * PerformActivity call. AttackPlayerIfNear keeps a cooldown of just over one second between
 * checks.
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
	public class Skeleton : Enemy
	{
		#region Properties

		/// <summary>
		/// Once set it stays true until the skeleton is removed.
		/// </summary>
		private bool goUnderground;

		#endregion

		#region Constructors

		public Skeleton()
		{
			IdleSoundFrequency = 5f;
			IdleSoundProbability = 5;
			IdleSoundTimer = IdleSoundFrequency;
			deathSound = "163440__under7dude__zombie-1";
			CurrentHoldingItemInHand = new StoneResource();
			InitialHP = CCRandom.GetRandomInt(5, 10);
			HP = InitialHP;
			// Scale is set in the constructor, before Initialize loads the animations.
			Node.Scale = 3.5f;
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IdleSound.Add("189281__huminaatio__zombie-breathing");
				MaxSpeed = 70f;

				LoadAnimations("Content/Animations/skeletonanimations.achx");

				walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
				walkRightAnimation = animations.Find(item => item.Name == "WalkRight");

				// Idle reuses the walk frames.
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
				// While the game is not playing, no timer moves on and no state changes.
				if (!GameController.Scene.GamePlaying)
					return;
				if (!goUnderground)
				{
					var tileAt = MC.Curr.World.GetTileAt(LocationX, LocationY);
					// Sinking starts when the skeleton's tile is air, the light there is above 80,
					// LocationY is at least 35 and the hour is from 5 to 20 inclusive.
					if (tileAt != null && tileAt.TileType == Blocks.Air
					&& MC.Curr.World.GetLightAt(LocationX, LocationY).LightValue > 80
					&& LocationY >= 35 && MC.Curr.World.TimeHour >= 5 && MC.Curr.World.TimeHour <= 20)
					{
						goUnderground = true;
					}
				}

				if (!goUnderground)
				{
					// A very high ZOrder draws the walking skeleton in front. While it sinks, -300
					// puts it behind.
					Node.ZOrder = 999999999;
					goUnderground = false;
					if (CCPoint.Distance(Center, MC.Curr.World.GameCursor.Center) < 600)
					{
						base.PerformActivity(seconds);
						AttackPlayerIfNear(seconds);
					}
				}
				// This is checked after the block above, so a skeleton that starts sinking moves
				// in the same call.
				if (goUnderground)
				{
					Node.ZOrder = -300;
					var tile = MC.Curr.World.GetTileAt(locationX, LocationY - 1);
					// It sinks 5 units per second while the tile below is mountain or grassland
					// and PositionY is above 1120. For example, a 0.02 s frame lowers it by 0.1.
					// Otherwise it is removed from the world.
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
		/// Each check resets the cooldown, whether or not a hit lands. Distances are taken to
		/// points 16 units above and below GameCursor's centre. Within 16 of either point the hit
		/// always lands. Between 16 and 45, CanReach decides. Example: dA 30 and dB 40 go to
		/// CanReach.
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
			// Counts up after the check, so the next check comes only after more than a second.
			timeSinceLastAttack += seconds;
		}
	}
}
