/*
 * Unit AI searches that look at tiles around a unit and return the first one meeting a goal, or
 * null. Most searches count a tile only when GetPathToTile returns a non-empty path. Several
 * searches call themselves with a radius one larger when nothing qualifies, up to a fixed cap, so
 * every failed pass adds another tile query.
 */
using Fenvivel;
using Fenvivel.Entities;
using Fenvivel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenvivel
{
    public static class AI
    {
        /// <summary>
        /// Passed as the fog-of-war argument only by FindNearestWaterTileToLand; the other searches
        /// pass their own value or the query default.
        /// </summary>
        public static bool RespectFOW = true;
        /// <summary>
        /// Multiplier on a unit's remaining moves that sets the search radius of
        /// FindNearestWaterTileToLand: 2 moves left with the default 3 gives radius 6.
        /// </summary>
        public static int LookAhead = 3;

        public static Tile FindNearestWaterTileToLand(UnitEntity unit)
        {
            var tiles = MC.Curr.World.GetSurroundingTilesDiagonal(unit.LocationX, unit.LocationY, (int)(unit.MovesLeft * LookAhead), true, RespectFOW);
            foreach (var tile in tiles)
            {
                // Tiles not bordering passable land are skipped, and a tile with no path is passed
                // over for the next one.
                if (!tile.AdjacentToPassableLand) continue;
                var path = MC.Curr.TouchScreen.GetPathToTile(unit, tile, false);
                if (path != null && path.Count > 0)
                    return tile;
            }
            return null;
        }

        internal static Tile FindNearestLand(UnitEntity currAIUnit)
        {
            // Only radius 1 is searched and no path is computed, so the result is just an adjacent
            // land tile. The last argument is false rather than RespectFOW.
            var tiles = MC.Curr.World.GetSurroundingTilesDiagonal(currAIUnit.LocationX, currAIUnit.LocationY, 1, true, false);
            foreach (var tile in tiles)
            {
                if (!(tile.IsLand && tile.IsPassable && tile.MovementCost < 10)) continue;
                return tile;
            }
            return null;
        }

        internal static Tile FindNearestUnexploredTile(UnitEntity unit, int radius = 2)
        {
            var tiles = MC.Curr.World.GetOuterTilesDiagonal(unit.LocationX, unit.LocationY, radius);
            foreach (var tile in tiles)
            {
                // A fog-of-war value of 0 marks an unexplored tile; any other value is skipped.
                if (unit.AssignedCivilization.FogOfWar[tile.LocalX, tile.LocalY] != 0) continue;
                var path = MC.Curr.TouchScreen.GetPathToTile(unit, tile, false);
                if (path != null && path.Count > 0)
                    return tile;
            }
            // Widens by one ring per call: the default start of 2 tries rings 2 through 10, nine
            // queries, before returning null.
            if (radius < 10)
            {
                radius++;
                return FindNearestUnexploredTile(unit, radius);
            }
            return null;
        }

        internal static Tile FindNearestWorkableTile(UnitEntity unit, int radius = 1)
        {
            // Tiles are tried best first by default focus yield. The whole area is read again on
            // each widening, so inner tiles are rechecked at every radius up to 10.
            var tiles = MC.Curr.World.GetSurroundingTilesDiagonal(unit.LocationX, unit.LocationY, radius).OrderBy(t => t.Yield.DefaultFocusYield).Reverse().ToList();
            foreach (var tile in tiles)
            {
                if (!tile.IsPassable || tile.MovementCost >= 10 || !tile.CanBeImproved || tile.IsImproved) continue;
                if (tile.CivilizationOwner == null || tile.CivilizationOwner.ID != unit.CivilizationID) continue;
                var path = MC.Curr.TouchScreen.GetPathToTile(unit, tile, false);
                if (path != null && path.Count > 0)
                    return tile;
            }
            if (radius < 10)
            {
                radius++;
                return FindNearestWorkableTile(unit, radius);
            }
            return null;
        }

        internal static Tile FindNearestHomeCity(UnitEntity unit)
        {
            // Fixed radius of 6 with no widening, so a city farther away gives null.
            var tiles = MC.Curr.World.GetSurroundingTilesDiagonal(unit.LocationX, unit.LocationY, 6);
            foreach (var tile in tiles)
            {
                if (!tile.HasCity || tile.CivilizationOwner.ID != unit.CivilizationID) continue;
                var path = MC.Curr.TouchScreen.GetPathToTile(unit, tile, false);
                if (path != null && path.Count > 0)
                    return tile;
            }

            return null;
        }

        internal static Tile FindNearestTileToSettle(UnitEntity unit, int radius = 3)
        {
            var tiles = MC.Curr.World.GetSurroundingTilesDiagonal(unit.LocationX, unit.LocationY, radius);
            var owned = new List<Tile>();
            foreach (var tile in tiles)
            {
                // Skips tiles that cannot host a city or that belong to another civilization;
                // unowned tiles are kept.
                if (!tile.CanFoundCity || tile.CivilizationOwner != null && tile.CivilizationOwner.ID != unit.CivilizationID) continue;
         
                owned.Add(tile);
            }

            // Highest city yield score first, so within one radius a reachable better site wins
            // regardless of distance.
            owned = owned.OrderBy(t => t.YieldScoreForCity).Reverse().ToList();
            foreach (var tile in owned)
            {
                var path = MC.Curr.TouchScreen.GetPathToTile(unit, tile, false);
                if (path != null && path.Count > 0)
                    return tile;
            }
            if (radius < 10)
            {
                radius++;
                return FindNearestTileToSettle(unit, radius);
            }
            return null;
        }

        internal static Tile FindNearestEnemy(UnitEntity unit, int radius = 1)
        {
            var tiles = MC.Curr.World.GetOuterTilesDiagonal(unit.LocationX, unit.LocationY, radius);
            foreach (var tile in tiles)
            {
                if (!tile.HasEnemyOf(unit.CivilizationID)) continue;
                var path = MC.Curr.TouchScreen.GetPathToTile(unit, tile, false);
                if (path != null && path.Count > 0)
                    return tile;
            }
            // The enemy search widens up to radius 32, beyond the cap of 10 used by the other
            // widening searches.
            if (radius < 32)
            {
                radius++;
                return FindNearestEnemy(unit, radius);
            }
            return null;
        }
    }
}
