// Stand-in for CocosSharp's CCLabel: draws nothing; its size is estimated from its text and font size.

using System;
using System.Collections.Generic;
using System.Text;

namespace CocosSharp
{
    /// <summary>
    /// Recomputes the content size each time the text, the dimensions or the line break is set, and
    /// Describe gives that box in world space with line breaks shown as \n.
    /// </summary>
    public class CCLabel : CCNode
    {
        readonly float fontSize;
        string text;
        CCSize dimensions;
        CCLabelLineBreak lineBreak;

        /// <summary>
        /// The font file and label format are ignored here, unlike CocosSharp, which uses them to
        /// load the font that lays out and renders the text.
        /// </summary>
        public CCLabel(string str, string fntFile, float size, CCLabelFormat labelFormat)
        {
            fontSize = size;
            AnchorPoint = CCPoint.AnchorMiddle;
            Text = str;
        }

        public virtual string Text
        {
            get { return text; }
            set
            {
                text = value ?? string.Empty;
                UpdateContentSize();
            }
        }

        public CCSize Dimensions
        {
            get { return dimensions; }
            set
            {
                dimensions = value;
                UpdateContentSize();
            }
        }

        public CCLabelLineBreak LineBreak
        {
            get { return lineBreak; }
            set
            {
                lineBreak = value;
                UpdateContentSize();
            }
        }

        public CCTextAlignment HorizontalAlignment { get; set; }

        public CCVerticalTextAlignment VerticalAlignment { get; set; }

        public bool IsAntialiased { get; set; }

        internal override string Describe()
        {
            return "label \"" + text.Replace("\r", "").Replace("\n", "\\n") + "\" " + FormatRect(BoundingBoxTransformedToWorld);
        }

        // Each character is about 0.6 of the font size wide, a CJK one a full font size; each line
        // is one font size high. A set dimension wins; with a width and a line break, lines wrap.
        void UpdateContentSize()
        {
            var lines = new List<float>();
            foreach (var line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                float width = 0;
                foreach (var token in Tokens(line))
                {
                    float tokenWidth = 0;
                    foreach (var c in token)
                        tokenWidth += CharWidth(c);
                    if (dimensions.Width > 0 && lineBreak != CCLabelLineBreak.None && width > 0 && width + tokenWidth > dimensions.Width)
                    {
                        lines.Add(width);
                        width = token == " " ? 0 : tokenWidth;
                    }
                    else
                        width += tokenWidth;
                }
                lines.Add(width);
            }
            float maxWidth = 0;
            foreach (var w in lines)
                maxWidth = Math.Max(maxWidth, w);
            ContentSize = new CCSize(
                dimensions.Width > 0 ? dimensions.Width : (float)Math.Ceiling(maxWidth),
                dimensions.Height > 0 ? dimensions.Height : (float)Math.Ceiling(lines.Count * fontSize));
        }

        // Words, spaces and single CJK characters are the units a line breaks between (single
        // characters when breaking by character).
        IEnumerable<string> Tokens(string line)
        {
            var word = new StringBuilder();
            foreach (var c in line)
            {
                if (lineBreak == CCLabelLineBreak.Word && c != ' ' && !IsWide(c))
                {
                    word.Append(c);
                    continue;
                }
                if (word.Length > 0)
                {
                    yield return word.ToString();
                    word.Clear();
                }
                yield return c.ToString();
            }
            if (word.Length > 0)
                yield return word.ToString();
        }

        float CharWidth(char c) => IsWide(c) ? fontSize : 0.6f * fontSize;

        static bool IsWide(char c) => c >= 0x2E80 && c <= 0xFFEF && !(c >= 0xD800 && c <= 0xDFFF);
    }
}
