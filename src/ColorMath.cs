/*
 * Converts colors between packed 0xRRGGBB ints, texture pixels, hex text and hue, saturation and
 * value. It also maps presses on a color wheel to a hue and saturation. FromHsv and ToHsv are
 * inverses up to rounding, and PickWheel and WheelPoint map between wheel positions and the same
 * hue and saturation.
 */
using System;
using UnityEngine;

namespace MuchBetterEmotes
{
    internal static class ColorMath
    {
        // A press a little outside the ring still counts and is pulled onto its edge.
        private const float WheelPressLimit = 1.08f;
        // Below this value no hue is distinct, so a press lifts it to full value.
        private const float WheelMinValue = 0.05f;

        /// <summary>
        /// Moves red to the lowest byte and blue to the third, with alpha full, so 0x123456 becomes
        /// 0xFF563412.
        /// </summary>
        public static uint ToPixel(int rgb)
        {
            uint red = (uint)((rgb >> 16) & 0xff);
            uint green = (uint)((rgb >> 8) & 0xff);
            uint blue = (uint)(rgb & 0xff);
            return 0xff000000u | (blue << 16) | (green << 8) | red;
        }

        /// <summary>
        /// Reverses ToPixel and drops alpha.
        /// </summary>
        public static int ToRgb(uint pixel)
        {
            uint red = pixel & 0xff;
            uint green = (pixel >> 8) & 0xff;
            uint blue = (pixel >> 16) & 0xff;
            return (int)((red << 16) | (green << 8) | blue);
        }

        public static string ToHex(int rgb) => "#" + (rgb & 0xffffff).ToString("X6");

        public static bool TryParseHex(string text, out int rgb)
        {
            rgb = 0;
            if (text == null) return false;
            // The '#' is optional, so "abc" and "#abc" both read, while null or empty text fails.
            int start = text.Length > 0 && text[0] == '#' ? 1 : 0;
            int count = text.Length - start;
            if (count != 3 && count != 6) return false;
            int value = 0;
            for (int i = start; i < text.Length; i++)
            {
                int digit = HexValue(text[i]);
                if (digit < 0) return false;
                value = (value << 4) | digit;
            }
            // For "#abc" the value is 0xABC, and each nibble times 0x11 at its place gives
            // 0xAABBCC.
            if (count == 3) // a three digit shorthand doubles each digit
                value = ((value >> 8) & 0xf) * 0x110000 + ((value >> 4) & 0xf) * 0x1100 + (value & 0xf) * 0x11;
            rgb = value;
            return true;
        }

        public static int FromHsv(float hue, float sat, float val)
        {
            // Hue wraps, so 1.25 and -0.75 both become 0.25.
            hue -= (float)Math.Floor(hue);
            sat = Math.Clamp(sat, 0, 1);
            val = Math.Clamp(val, 0, 1);
            float sextant = hue * 6;
            // A hue just below zero can wrap to exactly 1, giving sextant 6, which % 6 folds onto
            // the red face.
            int face = (int)sextant % 6;
            float blend = sextant - (int)sextant;
            float low = val * (1 - sat);
            float mid = val * (1 - sat * blend);
            float high = val * (1 - sat * (1 - blend));
            float r, g, b;
            switch (face)
            {
                case 0: r = val; g = high; b = low; break;
                case 1: r = mid; g = val; b = low; break;
                case 2: r = low; g = val; b = high; break;
                case 3: r = low; g = mid; b = val; break;
                case 4: r = high; g = low; b = val; break;
                default: r = val; g = low; b = mid; break;
            }
            // For example, hue 1/3 at full saturation and value lands on face 2 with blend 0,
            // giving 0x00FF00.
            return (Channel(r) << 16) | (Channel(g) << 8) | Channel(b);
        }

        /// <summary>
        /// Hue and saturation are ref so that a color without them keeps the caller's earlier
        /// values. Orange 0xFF8000 gives value 1, saturation 1 and a hue of about 0.084.
        /// </summary>
        public static void ToHsv(int rgb, ref float hue, ref float sat, out float val)
        {
            float r = ((rgb >> 16) & 0xff) / 255f;
            float g = ((rgb >> 8) & 0xff) / 255f;
            float b = (rgb & 0xff) / 255f;
            float high = Math.Max(r, Math.Max(g, b));
            float low = Math.Min(r, Math.Min(g, b));
            float range = high - low;
            val = high;
            if (high <= 0 || range <= 0)
            {
                if (high > 0) sat = 0;
                return; // pure black keeps the hue and saturation, an exact grey only the hue
            }
            sat = range / high;
            float sextant;
            if (high == r) sextant = (g - b) / range;
            else if (high == g) sextant = 2 + (b - r) / range;
            else sextant = 4 + (r - g) / range;
            hue = sextant / 6;
            // Magenta's sextant of -1 gives a hue of -1/6, which is wrapped here to 5/6.
            hue -= (float)Math.Floor(hue);
        }

        public static bool PickWheel(float unitX, float unitY, bool press,
            ref float hue, ref float sat, ref float val)
        {
            float x = (unitX - .5f) * 2;
            float y = (unitY - .5f) * 2;
            float length = (float)Math.Sqrt(x * x + y * y);
            // Only a press is limited; a drag that leaves the ring keeps following its edge. A
            // refused press returns false and leaves the color untouched.
            if (press && length > WheelPressLimit) return false;
            if (length > 1) { x /= length; y /= length; length = 1; }
            // Atan2 gives -π to π, so the hue starts out between -0.5 and 0.5 before it is
            // wrapped.
            hue = (float)(Math.Atan2(y, x) / (2 * Math.PI));
            hue -= (float)Math.Floor(hue);
            sat = length;
            if (press && val < WheelMinValue) val = 1; // take the hue at full value
            return true;
        }

        /// <summary>
        /// Inverse of PickWheel's angle and distance. It gives an offset from the center in the
        /// same -1 to 1 space, not unit coordinates.
        /// </summary>
        public static void WheelPoint(float hue, float sat, out float x, out float y)
        {
            double angle = hue * 2 * Math.PI;
            x = (float)Math.Cos(angle) * sat;
            y = (float)Math.Sin(angle) * sat;
        }

        /// <summary>
        /// Checks one typed character: it returns the letter to insert, upper-cased, or '\0' to
        /// refuse it. '#' is allowed only as the first character and only once, and no digit is
        /// taken once six are present.
        /// </summary>
        public static char ValidateHex(string text, int index, char letter)
        {
            if (letter == '#')
                return index == 0 && text.IndexOf('#') < 0 ? letter : '\0';
            if (HexValue(letter) < 0) return '\0';
            int digits = 0;
            for (int i = 0; i < text.Length; i++)
                if (HexValue(text[i]) >= 0) digits++;
            return digits >= 6 ? '\0' : char.ToUpperInvariant(letter);
        }

        /// <summary>
        /// Rounds to the nearest whole value, so 0.5 gives 128.
        /// </summary>
        private static int Channel(float value) => (int)(value * 255 + 0.5f);

        private static int HexValue(char letter)
        {
            if (letter >= '0' && letter <= '9') return letter - '0';
            if (letter >= 'a' && letter <= 'f') return letter - 'a' + 10;
            if (letter >= 'A' && letter <= 'F') return letter - 'A' + 10;
            return -1;
        }
    }
}
