// Stand-in for CocosSharp's CCDrawNode: draws nothing; it records what is drawn, and its content
// size covers it.

using System;
using System.Collections.Generic;
using System.Linq;

namespace CocosSharp
{
    public class CCDrawNode : CCNode
    {
        // What was drawn: the shape, its bounds in node space and its colours.
        readonly List<(string Shape, CCRect Bounds, string Colors)> shapes = new List<(string, CCRect, string)>();

        public CCBlendFunc BlendFunc { get; set; }

        public void DrawRect(CCRect rect, CCColor4B fillColor)
        {
            Add("rect", rect, "fill " + fillColor);
        }

        /// <summary>
        /// borderWidth is ignored here and only the colours are recorded; CocosSharp draws a border
        /// of that width.
        /// </summary>
        public void DrawRect(CCRect rect, CCColor4B fillColor, float borderWidth, CCColor4B borderColor)
        {
            Add("rect", rect, "fill " + fillColor + " border " + borderColor);
        }

        /// <summary>
        /// lineCap is ignored here, unlike CocosSharp, which shapes the line's ends by it.
        /// </summary>
        public void DrawLine(CCPoint from, CCPoint to, float lineWidth, CCColor4B color, CCLineCap lineCap = CCLineCap.Butt)
        {
            var half = lineWidth / 2;
            float minX = Math.Min(from.X, to.X), minY = Math.Min(from.Y, to.Y);
            Add("line", new CCRect(minX - half, minY - half, Math.Abs(to.X - from.X) + lineWidth, Math.Abs(to.Y - from.Y) + lineWidth), color.ToString());
        }

        public void DrawLine(CCPoint from, CCPoint to, CCColor4B color, CCLineCap lineCap = CCLineCap.Butt)
        {
            DrawLine(from, to, 1, color, lineCap);
        }

        public void DrawSolidCircle(CCPoint pos, float radius, CCColor4B color)
        {
            Add("circle", new CCRect(pos.X - radius, pos.Y - radius, radius * 2, radius * 2), color.ToString());
        }

        public void DrawCircle(CCPoint center, float radius, CCColor4B color)
        {
            Add("circle", new CCRect(center.X - radius, center.Y - radius, radius * 2, radius * 2), color.ToString());
        }

        public void Clear()
        {
            shapes.Clear();
            ContentSize = new CCSize(0, 0);
        }

        void Add(string shape, CCRect bounds, string colors)
        {
            shapes.Add((shape, bounds, colors));
            ContentSize = new CCSize(Math.Max(ContentSize.Width, bounds.MaxX), Math.Max(ContentSize.Height, bounds.MaxY));
        }

        // Each drawn rectangle and line, with its colours, in the world of the node's layer.
        internal override string Describe()
        {
            var drawn = shapes.Where(s => s.Shape == "rect" || s.Shape == "line").ToList();
            if (drawn.Count == 0)
                return null;
            return string.Join("\n", drawn.Select(r => r.Shape + " " + r.Colors + " " + FormatRect(WorldRect(r.Bounds))));
        }
    }
}
