// Stand-in for CocosSharp's CCSprite, CCSpriteFrame, CCSpriteSheet and CCTexture2D: no drawing;
// textures are blank placeholders of the right size whose pixels can be read and written.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace CocosSharp
{
    public class CCTexture2D
    {
        static readonly Dictionary<string, CCTexture2D> cache = new Dictionary<string, CCTexture2D>();

        public static bool DefaultIsAntialiased = true;

        public CCTexture2D(int pixelsWide, int pixelsHigh)
        {
            XNATexture = new Texture2D(pixelsWide, pixelsHigh);
        }

        public Texture2D XNATexture { get; }

        public CCSize ContentSizeInPixels => new CCSize(XNATexture.Width, XNATexture.Height);

        // The content file the texture stands for, null for a texture made in code.
        internal string Name { get; private set; }

        // The content root: files live in Assets/Content/ beside the running program.
        internal static string ContentPath(string path)
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Assets", "Content", path);
            if (!File.Exists(full) && !Path.HasExtension(path) && File.Exists(full + ".png"))
                full += ".png";
            return full;
        }

        // One texture per file, as the texture cache gives; its size comes from the PNG header,
        // or a placeholder size when the file is missing.
        internal static CCTexture2D FromFile(string path, CCSize sizeIfMissing = default)
        {
            var full = Path.GetFullPath(ContentPath(path));
            if (cache.TryGetValue(full, out var texture))
                return texture;
            int width = (int)sizeIfMissing.Width, height = (int)sizeIfMissing.Height;
            if (width <= 0 || height <= 0)
                width = height = 32;
            if (File.Exists(full))
            {
                var header = new byte[24];
                using (var stream = File.OpenRead(full))
                    stream.ReadExactly(header, 0, 24);
                // Bytes 16 to 23 of a PNG file are the width and height from its IHDR chunk, each
                // four bytes big-endian, after the 8-byte signature and the chunk's length and
                // type; this stub reads only those and decodes no pixels, unlike CocosSharp, which
                // loads the image itself.
                width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
                height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
            }
            texture = new CCTexture2D(width, height) { Name = path };
            cache[full] = texture;
            return texture;
        }
    }

    public class CCSpriteFrame
    {
        public CCSpriteFrame(CCTexture2D texture, CCRect rectInPxls)
        {
            Texture = texture;
            TextureRectInPixels = rectInPxls;
            ContentSize = rectInPxls.Size;
        }

        public CCTexture2D Texture { get; set; }

        public CCRect TextureRectInPixels { get; set; }

        public string TextureFilename { get; set; }

        internal CCSize ContentSize { get; set; }

        internal bool IsRotated { get; set; }

        internal CCPoint OffsetInPixels { get; set; }
    }

    public class CCSpriteSheet
    {
        // Reads a cocos2d XML plist: "frames" maps each frame name to a dict with "frame"
        // ({{x,y},{w,h}}) and optionally "offset", "rotated" and "sourceSize".
        public CCSpriteSheet(string fileName, string textureFileName)
        {
            var root = XDocument.Load(CCTexture2D.ContentPath(fileName)).Root.Element("dict");
            var plist = ReadDict(root);
            var frames = (Dictionary<string, object>)plist["frames"];
            CCSize sheetSize = default;
            if (plist.TryGetValue("metadata", out var meta) && ((Dictionary<string, object>)meta).TryGetValue("size", out var size))
                sheetSize = ParseSize((string)size);
            var texture = CCTexture2D.FromFile(textureFileName, sheetSize);

            Frames = new List<CCSpriteFrame>();
            foreach (var entry in frames)
            {
                var dict = (Dictionary<string, object>)entry.Value;
                var rect = ParseRect((string)(dict.TryGetValue("frame", out var f) ? f : dict["textureRect"]));
                var frame = new CCSpriteFrame(texture, rect) { TextureFilename = entry.Key };
                if (dict.TryGetValue("sourceSize", out var source))
                    frame.ContentSize = ParseSize((string)source);
                if (dict.TryGetValue("offset", out var offset))
                {
                    var o = ParseNumbers((string)offset);
                    frame.OffsetInPixels = new CCPoint(o[0], o[1]);
                }
                if (dict.TryGetValue("rotated", out var rotated))
                    frame.IsRotated = (bool)rotated;
                Frames.Add(frame);
            }
        }

        public List<CCSpriteFrame> Frames { get; }

        static Dictionary<string, object> ReadDict(XElement dict)
        {
            var result = new Dictionary<string, object>();
            var items = dict.Elements().ToList();
            for (int i = 0; i + 1 < items.Count; i += 2)
                result[items[i].Value] = ReadValue(items[i + 1]);
            return result;
        }

        static object ReadValue(XElement value)
        {
            switch (value.Name.LocalName)
            {
                case "dict": return ReadDict(value);
                case "true": return true;
                case "false": return false;
                case "array": return value.Elements().Select(ReadValue).ToList();
                default: return value.Value;
            }
        }

        static float[] ParseNumbers(string text) =>
            text.Split(new[] { '{', '}', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();

        static CCRect ParseRect(string text)
        {
            var n = ParseNumbers(text);
            return new CCRect(n[0], n[1], n[2], n[3]);
        }

        static CCSize ParseSize(string text)
        {
            var n = ParseNumbers(text);
            return new CCSize(n[0], n[1]);
        }
    }

    public class CCSprite : CCNode
    {
        CCTexture2D texture;
        CCRect textureRectInPixels;
        // The sheet frame or file the sprite shows, for the screen listing.
        string frameName;

        public static bool DefaultHalfTexelOffset { get; set; }

        public CCSprite(CCTexture2D texture = null, CCRect? texRectInPixels = null, bool rotated = false)
        {
            AnchorPoint = CCPoint.AnchorMiddle;
            BlendFunc = CCBlendFunc.AlphaBlend;
            IsAntialiased = CCTexture2D.DefaultIsAntialiased;
            if (texture != null)
            {
                this.texture = texture;
                textureRectInPixels = texRectInPixels ?? new CCRect(0, 0, texture.ContentSizeInPixels.Width, texture.ContentSizeInPixels.Height);
                ContentSize = textureRectInPixels.Size;
            }
        }

        public CCSprite(CCSpriteFrame spriteFrame) : this()
        {
            SpriteFrame = spriteFrame;
        }

        public CCSprite(string fileName, CCRect? texRectInPixels = null) : this(CCTexture2D.FromFile(fileName), texRectInPixels)
        {
        }

        public CCBlendFunc BlendFunc { get; set; }

        public bool IsAntialiased { get; set; }

        public bool FlipX { get; set; }

        public bool FlipY { get; set; }

        public CCTexture2D Texture
        {
            get { return texture; }
            set
            {
                texture = value;
                if (value != null && textureRectInPixels.Size.Width == 0 && textureRectInPixels.Size.Height == 0)
                    TextureRectInPixels = new CCRect(0, 0, value.ContentSizeInPixels.Width, value.ContentSizeInPixels.Height);
            }
        }

        public CCRect TextureRectInPixels
        {
            get { return textureRectInPixels; }
            set
            {
                textureRectInPixels = value;
                if (ContentSize.Width == 0 && ContentSize.Height == 0)
                    ContentSize = value.Size;
            }
        }

        // As CocosSharp does, the getter gives a frame of what the sprite shows now.
        public CCSpriteFrame SpriteFrame
        {
            get
            {
                return new CCSpriteFrame(texture, textureRectInPixels) { TextureFilename = frameName, ContentSize = ContentSize };
            }
            set
            {
                texture = value.Texture;
                textureRectInPixels = value.TextureRectInPixels;
                frameName = value.TextureFilename;
                ContentSize = value.ContentSize;
            }
        }

        // A sheet frame by its name; a texture by its file and the rectangle shown.
        internal override string Describe()
        {
            string shown = frameName != null
                ? frameName
                : (texture?.Name ?? "texture") + " " + FormatRect(textureRectInPixels);
            return "sprite " + shown + " " + FormatRect(BoundingBoxTransformedToWorld);
        }
    }
}
