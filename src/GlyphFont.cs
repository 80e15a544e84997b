/*
 * Turns a fixed-size alpha atlas into per-glyph ink bitmaps and decides which characters and text
 * the drawing code accepts. TryCreate thresholds the atlas once, IsInk then reads single glyph
 * pixels, and the static checks gate text by glyph range and maximum length.
 */
using UnityEngine;

namespace MuchBetterEmotes
{
    internal sealed class GlyphFont
    {
        private const int Count = 95;
        private const int AtlasWidth = 128;
        private const int AtlasHeight = 96;

        /// <summary>
        /// One bool per glyph pixel, stored glyph by glyph and then row by row, true where the
        /// atlas alpha was above 127.
        /// </summary>
        private readonly bool[] _ink;

        private GlyphFont(bool[] ink)
        {
            _ink = ink;
        }

        /// <summary>
        /// Rejects any atlas that is not exactly AtlasWidth by AtlasHeight with a buffer of
        /// matching length. Glyph g is read from grid column g % Columns and grid row g / Columns.
        /// </summary>
        public static bool TryCreate(byte[] alpha, int width, int height, out GlyphFont font)
        {
            font = null;
            if (width != AtlasWidth || height != AtlasHeight || alpha.Length != width * height)
            {
                return false;
            }
            bool[] ink = new bool[Count * Constants.Glyph.Height * Constants.Glyph.Width];
            for (int glyph = 0; glyph < Count; glyph++)
            {
                int left = glyph % Constants.Glyph.Columns * Constants.Glyph.Width;
                int top = glyph / Constants.Glyph.Columns * Constants.Glyph.Height;
                for (int row = 0; row < Constants.Glyph.Height; row++)
                {
                    for (int column = 0; column < Constants.Glyph.Width; column++)
                    {
                        ink[(glyph * Constants.Glyph.Height + row) * Constants.Glyph.Width + column] = alpha[(top + row) * width + left + column] > 127;
                    }
                }
            }
            font = new GlyphFont(ink);
            return true;
        }

        public static bool IsGlyph(int code)
        {
            return code >= Constants.Glyph.First && code <= Constants.Glyph.Last;
        }

        public static bool IsValidText(string text)
        {
            if (text == null || text.Length < 1 || text.Length > Constants.Draw.MaxText)
            {
                return false;
            }
            foreach (char c in text)
            {
                if (!IsGlyph(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns '\0' to reject the character when the text already holds MaxText characters or
        /// the character is outside the glyph range. Otherwise it returns the character itself.
        /// </summary>
        public static char ValidateChar(string text, int index, char added)
        {
            if (text.Length >= Constants.Draw.MaxText || !IsGlyph(added))
            {
                return '\0';
            }
            return added;
        }

        /// <summary>
        /// Expects a code that passes IsGlyph and x, y inside one glyph cell; other values read
        /// another glyph or fall outside the array.
        /// </summary>
        public bool IsInk(int code, int x, int y)
        {
            return _ink[((code - Constants.Glyph.First) * Constants.Glyph.Height + y) * Constants.Glyph.Width + x];
        }
    }
}
