using System;
using CocosSharp;
using Fenvivel.Shared.Entities;

namespace Fenvivel.Entities
{
    /// <summary>
    /// A light sample: a colour and a brightness (LightValue, 0 to 255). Chunks keep one per tile
    /// in their light map; emitters such as torches, fire and ores carry one in LightEmitting.
    /// The colour is stored as bytes so that saved lights do not hold engine types.
    /// </summary>
    [Serializable]
    public class Light : IDisposable
    {
        /// <summary>
        /// Brightness lost per tile as light spreads through open space (void, background or
        /// fluid tiles), so a full light of 255 reaches 15 tiles.
        /// </summary>
        private const int OpenFalloff = 17;

        /// <summary>
        /// Brightness lost per tile as light spreads into a solid block.
        /// </summary>
        private const int SolidFalloff = 51;

        private byte red = 255;
        private byte green = 255;
        private byte blue = 255;

        public int LightValue { get; set; }

        /// <summary>
        /// A white light of brightness 0, which is dark until LightValue is set.
        /// </summary>
        public Light()
        {
        }

        public Light(CCColor3B color, int value)
        {
            SetLight(color, value);
        }

        public Light(Light other)
        {
            red = other.red;
            green = other.green;
            blue = other.blue;
            LightValue = other.LightValue;
        }

        public void SetLight(CCColor3B color, int value)
        {
            red = color.R;
            green = color.G;
            blue = color.B;
            LightValue = value;
        }

        /// <summary>
        /// Spreads light from a brighter neighbour into this one. The neighbour loses
        /// OpenFalloff or SolidFalloff on the way, depending on the tile this light belongs to
        /// (null counts as open). If what arrives is brighter than this light, the brightness
        /// is raised to it and the two colours are mixed in proportion to their brightness.
        /// </summary>
        public void Blend(Light brighter, Tile tile)
        {
            bool open = tile == null || tile.IsVoid || tile.IsBackground || tile.IsFluid;
            int arriving = brighter.LightValue - (open ? OpenFalloff : SolidFalloff);
            if (arriving <= LightValue)
                return;

            int current = Math.Max(LightValue, 0);
            int total = arriving + current;
            red = (byte)((brighter.red * arriving + red * current) / total);
            green = (byte)((brighter.green * arriving + green * current) / total);
            blue = (byte)((brighter.blue * arriving + blue * current) / total);
            LightValue = arriving;
        }

        /// <summary>
        /// Keeps LightValue within 0 to 255 after a change.
        /// </summary>
        public void Fix()
        {
            LightValue = Math.Max(0, Math.Min(255, LightValue));
        }

        /// <summary>
        /// The tint for a tile sprite: half the light's colour and half white, scaled by the
        /// brightness. Full white light gives white; a black light at brightness 40 (the night
        /// minimum) still gives (20, 20, 20), so tiles dim at night without turning black.
        /// </summary>
        public CCColor3B GetColor()
        {
            return new CCColor3B(Tint(red), Tint(green), Tint(blue));
        }

        /// <summary>
        /// Background tiles sit behind the blocks, so they get three quarters of the tile tint.
        /// </summary>
        public CCColor3B GetColorForBackground()
        {
            var color = GetColor();
            return new CCColor3B((byte)(color.R * 3 / 4), (byte)(color.G * 3 / 4), (byte)(color.B * 3 / 4));
        }

        /// <summary>
        /// Entities take the same tint as tiles, so a unit matches the ground it stands on.
        /// </summary>
        public CCColor3B GetColorForEntity()
        {
            return GetColor();
        }

        /// <summary>
        /// A particle's own colour goes from StartColor to EndColor over its life. Particles made
        /// with ApplyLight set have that colour multiplied by the tile tint; the others keep it.
        /// </summary>
        public CCColor3B GetColorForParticle(Particle particle)
        {
            float age = particle.Life > 0 ? Math.Max(0, Math.Min(1, particle.CurrentLife / particle.Life)) : 1;
            var start = particle.StartColor;
            var end = particle.EndColor;
            var color = new CCColor3B(
                (byte)(start.R + (end.R - start.R) * age),
                (byte)(start.G + (end.G - start.G) * age),
                (byte)(start.B + (end.B - start.B) * age));

            if (!particle.ApplyLight)
                return color;

            var tint = GetColor();
            return new CCColor3B((byte)(color.R * tint.R / 255), (byte)(color.G * tint.G / 255), (byte)(color.B * tint.B / 255));
        }

        /// <summary>
        /// A light holds no engine resources. The same instance can be both in a chunk's light
        /// map and an entity's CurrentLight, so disposing it leaves it unchanged.
        /// </summary>
        public void Dispose()
        {
        }

        private byte Tint(byte channel)
        {
            int value = Math.Max(0, Math.Min(255, LightValue));
            return (byte)(value * (255 + channel) / 510);
        }
    }
}
