using System;

namespace Fenvivel.Entities
{
    /// <summary>
    /// Void is 0 and is therefore the default value of a Blocks field.
    /// </summary>
    public enum  Blocks
    {
        Void,
        Mountain,
        GrassLand,
        Stone,
        Trunk,
        Leafes,
        Bounds,
        Gold,
        Plank,
        Coal,
        Iron,
        Forest,
        CobbleStone,
        Background,
        TreeSapling,
        Water,
        Desert,
        Lava,
        Coast,
        Plains,
        Tundra,
        Polar,
        // Used by the side-view entities. Their Tiles.TempTiles templates copy the nearest block
        // above.
        Air,
        Cave,
        ProceduralGrass,
        // StandardWorldGenerator names the map's blocks by another list: each of these is the
        // block above under the generator's name.
        Grass = Coast,
        Sand = GrassLand,
        SideWalk = Plains,
        Ash = Tundra,
        Ice = Polar,
        DeepWater = Bounds,
    }
}
