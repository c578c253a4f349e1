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
        // Used by StandardWorldGenerator and the side-view entities. Their Tiles.TempTiles
        // templates copy the nearest block above.
        Air,
        Ash,
        Cave,
        DeepWater,
        Grass,
        Ice,
        ProceduralGrass,
        Sand,
        SideWalk,
    }
}
