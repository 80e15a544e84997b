using System;

namespace MuchBetterEmotes
{
    /// <summary>
    /// Points and strokes in flat fixed arrays, with strokes holding the index of their first
    /// point; once full, further points are refused.
    /// </summary>
    internal sealed class DrawLog
    {
        private readonly ushort[] _x;
        private readonly ushort[] _y;
        private readonly int[] _starts;
        private readonly int[] _colors;
        private readonly byte[] _sizes;
        /// <summary>
        /// Glyph points a text stroke still needs before it closes.
        /// </summary>
        private int _left;

        public DrawLog(int capacity)
        {
            Capacity = capacity;
            _x = new ushort[capacity];
            _y = new ushort[capacity];
            _starts = new int[capacity];
            _colors = new int[capacity];
            _sizes = new byte[capacity];
        }

        public int Capacity { get; }
        public int PointCount { get; private set; }
        public int StrokeCount { get; private set; }
        public bool Open { get; private set; }

        // Erasing uses the color -1, and clearing the size 1. A text size packs
        // a length and a scale from 128 to 255, which no size in pixels reaches.
        public static bool IsValidStroke(int color, int size)
        {
            if (color < -1 || color > 0xFFFFFF) return false;
            // Clear and text strokes need a real color, never the eraser's -1.
            if (size == Constants.Brush.FillSize || IsText(size)) return color >= 0;
            return size >= Constants.Draw.MinSize && size <= Constants.Draw.MaxSize;
        }

        public static bool IsText(int size) => size >= Constants.Brush.TextSize && size <= 255;

        public static int TextSize(int length, int scale)
            => Constants.Brush.TextSize + (length - 1) * Constants.Draw.MaxScale + (scale - 1);

        public static int TextLength(int size) => (size - Constants.Brush.TextSize) / Constants.Draw.MaxScale + 1;

        public static int TextScale(int size) => (size - Constants.Brush.TextSize) % Constants.Draw.MaxScale + 1;

        // A text stroke has its start point and then one point for every two
        // glyphs.
        public static int StrokePoints(int size)
            => IsText(size) ? 1 + (TextLength(size) + 1) / 2 : 1;

        public ushort X(int point) => _x[point];
        public ushort Y(int point) => _y[point];
        public int StrokeStart(int stroke) => _starts[stroke];

        /// <summary>
        /// The last stroke runs to the end of the points, since no later start bounds it.
        /// </summary>
        public int StrokeEnd(int stroke) => stroke + 1 < StrokeCount ? _starts[stroke + 1] : PointCount;

        public int StrokeColor(int stroke) => _colors[stroke];
        public int StrokeSize(int stroke) => _sizes[stroke];

        // Strokes are kept in the order they were started, so the stroke that
        // owns a point is the last one that began at or before it.
        public int StrokeOf(int point)
        {
            int low = 0;
            int high = StrokeCount - 1;
            // Rounds mid upward so low always advances and the search ends; an empty log gives 0.
            while (low < high)
            {
                int mid = (low + high + 1) >> 1;
                if (_starts[mid] <= point) low = mid;
                else high = mid - 1;
            }
            return low;
        }

        public Stroke GetStroke(int stroke)
        {
            int start = _starts[stroke];
            // Colors stay ints so the eraser's -1 survives, while sizes fit a byte.
            var data = new Stroke(_colors[stroke], _sizes[stroke], StrokeEnd(stroke) - start);
            Array.Copy(_x, start, data.X, 0, data.X.Length);
            Array.Copy(_y, start, data.Y, 0, data.Y.Length);
            return data;
        }

        public bool AddStroke(Stroke stroke)
        {
            // A stroke with no points throws here, since its first point is read.
            if (!Begin(stroke.Color, stroke.Size, stroke.X[0], stroke.Y[0])) return false;
            for (int i = 1; i < stroke.X.Length; i++)
                if (!Add(stroke.X[i], stroke.Y[i])) return false;
            return true;
        }

        public bool Begin(int color, int size, ushort x, ushort y)
        {
            if (!IsValidStroke(color, size) || PointCount >= Capacity) return false;
            _starts[StrokeCount] = PointCount;
            _colors[StrokeCount] = color;
            // Sizes above 255 never pass IsValidStroke, so the cast cannot wrap.
            _sizes[StrokeCount] = (byte)size;
            StrokeCount++;
            _x[PointCount] = x;
            _y[PointCount] = y;
            PointCount++;
            _left = IsText(size) ? StrokePoints(size) - 1 : 0;
            // A clear stroke is one point and closes at once, so nothing can be added to it.
            Open = size != Constants.Brush.FillSize;
            return true;
        }

        // A pen stroke keeps taking points until the next one begins. A text one
        // takes points until the ones that carry its glyphs are all in place, and
        // a point that names no glyph is refused.
        public bool Add(ushort x, ushort y)
        {
            if (!Open || PointCount >= Capacity) return false;
            if (_left > 0)
            {
                if (!IsValidPair(x, y)) return false;
                _left--;
                if (_left == 0) Open = false;
            }
            _x[PointCount] = x;
            _y[PointCount] = y;
            PointCount++;
            return true;
        }

        public void Undo()
        {
            if (StrokeCount > 0)
            {
                StrokeCount--;
                // Drops the last stroke with all its points, since its start marks where they
                // began.
                PointCount = _starts[StrokeCount];
            }
            Open = false;
            _left = 0;
        }

        public void Clear()
        {
            PointCount = 0;
            StrokeCount = 0;
            Open = false;
            _left = 0;
        }

        public void CopyFrom(DrawLog other)
        {
            PointCount = other.PointCount;
            StrokeCount = other.StrokeCount;
            Open = other.Open;
            _left = other._left;
            // Only the used part is copied; the rest of the target is stale but never read.
            Array.Copy(other._x, _x, PointCount);
            Array.Copy(other._y, _y, PointCount);
            Array.Copy(other._starts, _starts, StrokeCount);
            Array.Copy(other._colors, _colors, StrokeCount);
            Array.Copy(other._sizes, _sizes, StrokeCount);
        }

        // Which letter a point names is looked up here. The last one may be
        // alone, when an odd number of letters left a pair half empty, and then
        // its second half must be zero.
        private bool IsValidPair(ushort x, ushort y)
        {
            if (!GlyphFont.IsGlyph(x)) return false;
            bool lone
                = _left == 1 && (TextLength(_sizes[StrokeCount - 1]) & 1) == 1;
            return lone ? y == 0 : GlyphFont.IsGlyph(y);
        }
    }
}
