/*
 * Builds a chunk's block map from seeded noise in a fixed sequence of passes over the flat
 * row-major Map, indexed by row * Columns + column. The map is first filled with Grass, and noise
 * then carves water, sand and sidewalk. Later passes only rewrite chosen block types, so each
 * depends on what the earlier ones left: lakes turn low-noise land to water, latitude bands add
 * desert, then ash, then ice. A DeepWater border is laid last so nothing replaces it. The seed
 * goes into the static SimplexNoise.Seed, so every generator shares it.
 */
using CocosSharp;
using Fenvivel.Utils;
using System;
using System.Xml.Serialization;

namespace Fenvivel.Entities
{
    public class StandardWorldGenerator
    {
        protected Chunk chunk;

        public StandardWorldGenerator(Chunk chunk, int seed)
        {
            this.chunk = chunk;

            //set seed
            SimplexNoise.Seed = seed;
        }

        public void GenerateProceduralWorld()
        {
            GenerateOcean();
            GenerateLands();
           
            GenerateLakes();

            GenerateDesert();
            GenerateTundra();

            GeneratePolarCaps();
            //set bounds
            GenerateBounds();
        }

        /// <summary>
        /// Turns Sand, SideWalk or Ash cells whose finer-scale noise (scale 0.1) is under 50 into
        /// Water. The noise is computed for every cell but used only on those.
        /// </summary>
        private void GenerateLakes()
        {
            for (int i = 0; i < World.Columns; i++)
            {
                for (int j = 0; j < World.Rows; j++)
                {
                    float n = chunk.GetNoise2D(i, j, 0.1f);
                    if (chunk.Map[j * World.Columns + i] == (byte)Blocks.Sand
                        || chunk.Map[j * World.Columns + i] == (byte)Blocks.SideWalk
                        || chunk.Map[j * World.Columns + i] == (byte)Blocks.Ash)
                    {
                        if (n < 50)
                            chunk.Map[j * World.Columns + i] = (byte)Blocks.Water;
                    }
                }
            }
        }

        /// <summary>
        /// With width 2, the bands are rows 0 to 2 and rows Rows-3 to Rows-1, because each test
        /// excludes both ends. Sand, SideWalk and Ash there become Ice; Desert and Water are kept.
        /// </summary>
        private void GeneratePolarCaps()
        {
            int width = 2;
            int southBand = World.Rows - 2;
            int northBand = 1;

            for (int i = 0; i < World.Columns; i++)
            {
                for (int j = 0; j < World.Rows; j++)
                {
                    if (j > northBand - width && j < northBand + width || j > southBand - width && j < southBand + width)
                    {
                        if (chunk.Map[j * World.Columns + i] == (byte)Blocks.Sand || chunk.Map[j * World.Columns + i] == (byte)Blocks.SideWalk
                            || chunk.Map[j * World.Columns + i] == (byte)Blocks.Ash)
                            chunk.Map[j * World.Columns + i] = (byte)Blocks.Ice;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one block when the chunk's index falls inside Map; out-of-range positions are
        /// ignored.
        /// </summary>
        private void SetMapBlock(int x, int y, Blocks blockType)
        {
            int index = chunk.GetIndex(x, y);
            if (index >= 0 && index < chunk.Map.Length)
                chunk.Map[index] = (byte)blockType;
        }

        /// <summary>
        /// Fills a square centered on (x, y) that reaches width/2 cells each way, so the side is
        /// 2*(width/2)+1. Width 3 covers x-1 to x+1, and width 4 covers x-2 to x+2. Only the flat
        /// index is checked against Map.
        /// </summary>
        private void PaintBlock(Blocks tileType, int x, int y, int width)
        {
            for (int i = x - width / 2; i < x + width / 2 + 1; i++)
            {
                for (int j = y - width / 2; j < y + width / 2 + 1; j++)
                {
                    var index = (j * World.Columns + i);
                    if (index >= 0 && index < chunk.Map.Length)
                        chunk.Map[index] = (byte)tileType;
                }
            }
        }

        /// <summary>
        /// Sets the top and bottom rows, then the first and last columns, to DeepWater; the corners
        /// are written twice.
        /// </summary>
        private void GenerateBounds()
        {
            int i = 0;
            int j = 0;
            for (; j < World.Columns; j++)
            {
                chunk.Map[i * World.Columns + j] = (byte)Blocks.DeepWater;
            }
            i = World.Rows - 1;
            for (j = 0; j < World.Columns; j++)
            {
                chunk.Map[i * World.Columns + j] = (byte)Blocks.DeepWater;
            }
            j = 0;
            i = 0;
            for (; i < World.Rows; i++)
            {
                chunk.Map[i * World.Columns + j] = (byte)Blocks.DeepWater;
            }
            j = World.Columns - 1;
            for (i = 0; i < World.Rows; i++)
            {
                chunk.Map[i * World.Columns + j] = (byte)Blocks.DeepWater;
            }
        }

        /// <summary>
        /// Sets every cell to Grass. GenerateLands depends on this, because it only rewrites Grass
        /// cells.
        /// </summary>
        private void GenerateOcean()
        {
            //generate ocean
            for (int i = 0; i < World.Columns; i++)
            {
                for (int j = 0; j < World.Rows; j++)
                {
                    var blockType = Blocks.Grass;
                    chunk.Map[j * World.Columns + i] = (byte)blockType;
                }
            }
        }

        /// <summary>
        /// Returns the shared temp tile for the block stored at (x, y), indexed by the block byte,
        /// or null when the position falls outside Map.
        /// </summary>
        Tile GetTempTile(Chunk chunk, int x, int y)
        {
            int index = chunk.GetIndex(x, y);
            if (index >= 0 && index < chunk.Map.Length)
            {
                var blockType = (Blocks)chunk.Map[index];
                return Tiles.Instance.TempTiles[(int)blockType];
            }
            return null;
        }

        private void GenerateLands()
        {
            //generate body of the continents
            for (int i = 0; i < World.Columns; i++)
            {
                for (int j = 0; j < World.Rows; j++)
                {
                    // The thresholds apply in order and the last match wins. n < 60 gives
                    // SideWalk, 60 to under 130 Sand, and 130 to under 155 Water; 155 to 215 stays
                    // Grass. Above 215 and under 255 gives Water, except that above 225 and under
                    // 250 a GetRandomInt(0, 100) draw below 95 makes it Sand. Example: n = 100
                    // first becomes Water, then Sand, and stays Sand.
                    float n = chunk.GetNoise2D(i, j, 0.037f);
                    if (chunk.Map[j * World.Columns + i] == (byte)Blocks.Grass)
                    {
                        if (n < 155)
                            chunk.Map[j * World.Columns + i] = (byte)Blocks.Water;
                        if (n < 130)
                            chunk.Map[j * World.Columns + i] = (byte)Blocks.Sand;
                        if (n > 215 && n < 255)
                            chunk.Map[j * World.Columns + i] = (byte)Blocks.Water;
                        if (CCRandom.GetRandomInt(0, 100) < 95 && n > 225 && n < 250)
                            chunk.Map[j * World.Columns + i] = (byte)Blocks.Sand;
                        if (n < 60)
                            chunk.Map[j * World.Columns + i] = (byte)Blocks.SideWalk;
                    }
                }
            }

            //generate lazy coast
            for (int i = 0; i < World.Columns; i++)
            {
                // Runs after the whole first pass. Every cell that is still Grass turns its
                // non-Grass, non-Water neighbours in a 3x3 block into Water, which gives land a
                // coastline.
                for (int j = 0; j < World.Rows; j++)
                {
                    if (chunk.Map[j * World.Columns + i] == (byte)Blocks.Grass)
                        GenerateCoastAroundLand(i, j);
                }
            }


        }

        private void GenerateCoastAroundLand(int x, int y)
        {
            for (int i = x - 1; i <= x + 1; i++)
            {
                for (int j = y - 1; j <= y + 1; j++)
                {
                    var index = chunk.GetIndex(i, j);
                    if (index >= 0 && index < chunk.Map.Length)
                    {
                        if (chunk.Map[index] != (byte)Blocks.Grass && chunk.Map[index] != (byte)Blocks.Water)
                            chunk.Map[index] = (byte)Blocks.Water;
                    }
                }
            }
        }

        private void GenerateDesert()
        {
            int width = 2;
            // Convert.ToInt32(8.4f) rounds to 8, so the bands center on rows 13 and 29 and, with
            // width 2, cover rows 12 to 14 and 28 to 30. Sand or SideWalk there with noise under
            // 140 becomes Desert when a GetRandomInt(0, 100) draw is below 80.
            int desertSize = Convert.ToInt32(8.4f);

            int southBand = 21 + desertSize;
            int northBand = 21 - desertSize;

            for (int i = 0; i < World.Columns; i++)
            {
                for (int j = 0; j < World.Rows; j++)
                {
                    if (j > northBand - width && j < northBand + width || j > southBand - width && j < southBand + width)
                    {
                        float n = chunk.GetNoise2D(i, j);
                        if (chunk.Map[j * World.Columns + i] == (byte)Blocks.Sand || chunk.Map[j * World.Columns + i] == (byte)Blocks.SideWalk)
                            if (n < 140 && CCRandom.GetRandomInt(0, 100) < 80)
                                chunk.Map[j * World.Columns + i] = (byte)Blocks.Desert;
                    }
                }
            }
        }

        private void GenerateTundra()
        {
            int width = 2;
            // 4.2 rounds to 4, giving bands on rows 3 to 5 and rows Rows-5 to Rows-3. Sand or
            // SideWalk there with noise under 180 becomes Ash; Desert from the previous pass is
            // left alone.
            int tundraSize = Convert.ToInt32(4.2f);

            int southBand = World.Rows - tundraSize;
            int northBand = tundraSize;

            for (int i = 0; i < World.Columns; i++)
            {
                for (int j = 0; j < World.Rows; j++)
                {
                    if (j > northBand - width && j < northBand + width || j > southBand - width && j < southBand + width)
                    {
                        float n = chunk.GetNoise2D(i, j);
                        if (chunk.Map[j * World.Columns + i] == (byte)Blocks.Sand || chunk.Map[j * World.Columns + i] == (byte)Blocks.SideWalk)
                            if (n < 180)
                                chunk.Map[j * World.Columns + i] = (byte)Blocks.Ash;
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the 2x2 block from (x-1, y-1) to (x, y), because both loops stop before x+1
        /// and y+1. It returns 15 on the first Cave found, else 0.
        /// </summary>
        private float GetCaveBonus(int x, int y)
        {
            for (int i = x - 1; i < x + 1; i++)
            {
                for (int j = y - 1; j < y + 1; j++)
                {
                    var index = (j * World.Columns + i);
                    if (index >= 0 && index < chunk.Map.Length && chunk.Map[index] == (byte)Blocks.Cave)
                        return 15;
                }
            }
            return 0;
        }
    }
}
