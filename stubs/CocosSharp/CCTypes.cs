// Stand-in for CocosSharp's value types: CCPoint, CCPoint3, CCSize, CCSizeI, CCRect, CCVector2,
// CCColor3B, CCColor4B, CCColor4F, CCBlendFunc, CCMathHelper, CCRandom, CCLabelFormat and the enums
// CCTextAlignment, CCVerticalTextAlignment, CCLabelLineBreak, CCLineCap, CCEmitterMode.

using System;
using Microsoft.Xna.Framework;

namespace CocosSharp
{
    [Serializable]
    public struct CCPoint
    {
        public static readonly CCPoint Zero = new CCPoint(0, 0);
        public static readonly CCPoint AnchorMiddle = new CCPoint(0.5f, 0.5f);

        public float X;
        public float Y;

        public CCPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Normalize()
        {
            var length = (float)Math.Sqrt(X * X + Y * Y);
            if (length < float.Epsilon)
                return 0;
            X /= length;
            Y /= length;
            return length;
        }

        public static float Distance(CCPoint v1, CCPoint v2)
        {
            float dx = v1.X - v2.X, dy = v1.Y - v2.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public static float Dot(CCPoint p1, CCPoint p2) => p1.X * p2.X + p1.Y * p2.Y;

        public static CCPoint operator +(CCPoint p1, CCPoint p2) => new CCPoint(p1.X + p2.X, p1.Y + p2.Y);
        public static CCPoint operator -(CCPoint p1, CCPoint p2) => new CCPoint(p1.X - p2.X, p1.Y - p2.Y);
        public static CCPoint operator *(CCPoint p, float value) => new CCPoint(p.X * value, p.Y * value);
        public static bool operator ==(CCPoint p1, CCPoint p2) => p1.X == p2.X && p1.Y == p2.Y;
        public static bool operator !=(CCPoint p1, CCPoint p2) => !(p1 == p2);

        public override bool Equals(object obj) => obj is CCPoint p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"CCPoint : (x={X}, y={Y})";
    }

    [Serializable]
    public struct CCPoint3
    {
        public float X;
        public float Y;
        public float Z;

        public CCPoint3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    [Serializable]
    public struct CCSize
    {
        public float Width;
        public float Height;

        public CCSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public override string ToString() => $"{Width} x {Height}";
    }

    [Serializable]
    public struct CCSizeI
    {
        public int Width;
        public int Height;

        public CCSizeI(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    [Serializable]
    public struct CCRect
    {
        public CCPoint Origin;
        public CCSize Size;

        public CCRect(float x, float y, float width, float height)
        {
            Origin = new CCPoint(x, y);
            Size = new CCSize(width, height);
        }

        public float MinX => Origin.X;
        public float MaxX => Origin.X + Size.Width;
        public float MinY => Origin.Y;
        public float MaxY => Origin.Y + Size.Height;
        public CCPoint LowerLeft => new CCPoint(MinX, MinY);
        public CCPoint UpperRight => new CCPoint(MaxX, MaxY);
        public CCPoint Center => new CCPoint(Origin.X + Size.Width / 2, Origin.Y + Size.Height / 2);

        public bool ContainsPoint(CCPoint point) => ContainsPoint(point.X, point.Y);

        public bool ContainsPoint(float x, float y) => x >= MinX && x <= MaxX && y >= MinY && y <= MaxY;

        public bool IntersectsRect(CCRect rect) =>
            !(MaxX < rect.MinX || rect.MaxX < MinX || MaxY < rect.MinY || rect.MaxY < MinY);

        public override string ToString() => $"({Origin.X}, {Origin.Y}, {Size.Width}, {Size.Height})";
    }

    [Serializable]
    public struct CCVector2
    {
        public float X;
        public float Y;

        public CCVector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static CCVector2 Zero => new CCVector2(0, 0);

        public static bool operator ==(CCVector2 value1, CCVector2 value2) => value1.X == value2.X && value1.Y == value2.Y;
        public static bool operator !=(CCVector2 value1, CCVector2 value2) => !(value1 == value2);

        public override bool Equals(object obj) => obj is CCVector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y);
    }

    [Serializable]
    public struct CCColor3B
    {
        public static readonly CCColor3B White = new CCColor3B(255, 255, 255);
        public static readonly CCColor3B Yellow = new CCColor3B(255, 255, 0);
        public static readonly CCColor3B Green = new CCColor3B(0, 255, 0);
        public static readonly CCColor3B Red = new CCColor3B(255, 0, 0);
        public static readonly CCColor3B Black = new CCColor3B(0, 0, 0);

        public byte R;
        public byte G;
        public byte B;

        public CCColor3B(byte red, byte green, byte blue)
        {
            R = red;
            G = green;
            B = blue;
        }

        public CCColor3B(CCColor4B color4B) : this(color4B.R, color4B.G, color4B.B)
        {
        }

        public static bool operator ==(CCColor3B p1, CCColor3B p2) => p1.R == p2.R && p1.G == p2.G && p1.B == p2.B;
        public static bool operator !=(CCColor3B p1, CCColor3B p2) => !(p1 == p2);

        public override bool Equals(object obj) => obj is CCColor3B c && this == c;
        public override int GetHashCode() => HashCode.Combine(R, G, B);
    }

    [Serializable]
    public struct CCColor4B
    {
        public static readonly CCColor4B Transparent = new CCColor4B(0, 0, 0, 0);
        public static readonly CCColor4B White = new CCColor4B(255, 255, 255, 255);
        public static readonly CCColor4B Green = new CCColor4B(0, 255, 0, 255);
        public static readonly CCColor4B Blue = new CCColor4B(0, 0, 255, 255);
        public static readonly CCColor4B Red = new CCColor4B(255, 0, 0, 255);
        public static readonly CCColor4B Black = new CCColor4B(0, 0, 0, 255);

        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public CCColor4B(byte red, byte green, byte blue, byte alpha)
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }

        public CCColor4B(byte red, byte green, byte blue) : this(red, green, blue, 255)
        {
        }

        public static implicit operator Color(CCColor4B point) => new Color(point.R, point.G, point.B, point.A);

        public override string ToString() => $"{R},{G},{B},{A}";
    }

    [Serializable]
    public struct CCColor4F
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public CCColor4F(float red, float green, float blue, float alpha)
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }
    }

    [Serializable]
    public struct CCBlendFunc
    {
        // GL blend factors: ONE, SRC_ALPHA, ONE_MINUS_SRC_ALPHA
        public static readonly CCBlendFunc AlphaBlend = new CCBlendFunc(1, 0x0303);
        public static readonly CCBlendFunc NonPremultiplied = new CCBlendFunc(0x0302, 0x0303);

        public int Source;
        public int Destination;

        public CCBlendFunc(int src, int dst)
        {
            Source = src;
            Destination = dst;
        }
    }

    public static class CCMathHelper
    {
        public static float ToDegrees(float radians) => radians * (180f / (float)Math.PI);

        public static float ToRadians(float degrees) => degrees * ((float)Math.PI / 180f);
    }

    public static class CCRandom
    {
        static readonly Random random = new Random();

        // The upper bound is exclusive, as System.Random's.
        public static int GetRandomInt(int min, int max) => random.Next(min, max);

        public static float GetRandomFloat(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public class CCLabelFormat
    {
        internal readonly string Kind;

        CCLabelFormat(string kind)
        {
            Kind = kind;
        }

        /// <summary>
        /// SystemFont is the only format in this stub, and it records only its kind name;
        /// CocosSharp's CCLabelFormat also offers the BitMapFont and SpriteFont formats.
        /// </summary>
        public static CCLabelFormat SystemFont { get; } = new CCLabelFormat("SystemFont");
    }

    public enum CCTextAlignment
    {
        Left,
        Center,
        Right
    }

    public enum CCVerticalTextAlignment
    {
        Top,
        Center,
        Bottom
    }

    public enum CCLabelLineBreak
    {
        None,
        Character,
        Word
    }

    public enum CCLineCap
    {
        Square,
        Round,
        Butt
    }

    public enum CCEmitterMode
    {
        Gravity,
        Radius
    }
}
