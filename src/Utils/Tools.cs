/*
 * Static helpers for geometry and colour: straight-line distance between two points, the pixel
 * colour at a point in a sprite's texture region, and an equal blend of two colours in either the
 * CocosSharp or the XNA colour type.
 */
using Microsoft.Xna.Framework;
using System;

namespace Fenvivel.Utils
{
    public class Tools
    {
        public static double Distance(double x1, double y1, double x2, double y2)
        {
            // For example, (0,0) and (3,4) give 5.
            return System.Math.Sqrt(System.Math.Pow(x1 - x2, 2) + System.Math.Pow(y1 - y2, 2));
        }

        public static Microsoft.Xna.Framework.Color GetColorAt(CocosSharp.CCSprite sprite, int x, int y)
        {
            // Coordinates are relative to the sprite's texture rectangle and are shifted into the
            // full texture.
            x += (int)sprite.TextureRectInPixels.MinX;
            y += (int)sprite.TextureRectInPixels.MinY;

            Microsoft.Xna.Framework.Graphics.Texture2D texture = sprite.Texture.XNATexture;
            Microsoft.Xna.Framework.Color[] colors = new Microsoft.Xna.Framework.Color[texture.Width * texture.Height];

            // The whole texture is copied out on every call before one pixel is read.
            texture.GetData(colors);
            if ((x >= 0) && (x < texture.Width) && (y >= 0) && (y < texture.Height))
                return colors[y * texture.Width + x];
            // Points outside the texture return Transparent instead of throwing.
            return Microsoft.Xna.Framework.Color.Transparent;
        }

        public static CocosSharp.CCColor3B Blend(CocosSharp.CCColor3B cc1, CocosSharp.CCColor3B cc2)
        {
            // CCColor3B has no alpha, so both colours are blended as fully opaque.
            Microsoft.Xna.Framework.Color c1 = new Microsoft.Xna.Framework.Color(cc1.R, cc1.G, cc1.B, 255);
            Microsoft.Xna.Framework.Color c2 = new Microsoft.Xna.Framework.Color(cc2.R, cc2.G, cc2.B, 255);
            Microsoft.Xna.Framework.Color c3 = Tools.Blend(c1, c2);

            return new CocosSharp.CCColor3B(c3.R, c3.G, c3.B);
        }

        public static Microsoft.Xna.Framework.Color Blend(Microsoft.Xna.Framework.Color c1, Microsoft.Xna.Framework.Color c2)
        {
            // A 0.5 lerp gives the midpoint. For example, pure red and pure blue give roughly
            // (128,0,128).
            return Microsoft.Xna.Framework.Color.Lerp(c1, c2, 0.5f);
        }
    }
}
