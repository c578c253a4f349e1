/*
 * Lists the tasks an AI-controlled unit can be set to; None is zero, so an unset field reads None.
 */
using System;
using CocosSharp;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;
using Fenvivel.Utils.Pathfinder;

namespace Fenvivel.Entities
{
	[Serializable]
	public enum AIUnitState
	{
		None,
		Explore,
		FindNearestLand,
		CarryOffUnit,
		FoundCity,
		Sentry,
		ChooseProduction,
		FindLocationForCity,
		GoToWorkableTile,
		WorkTile,
		GoToNearestCity,
		FindNearestLandToSettle,
		AttackNearestEnemy
	}
}
