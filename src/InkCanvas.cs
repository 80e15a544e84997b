/*
 * Rasterises a DrawLog onto a pixel buffer that starts as a copy of a base image. Replay paints
 * the log's points in order from _next and spends a cost budget, and optionally a clock deadline,
 * on each call. Callers run StartReplay and then StepReplay, or PaintNew for appended points,
 * until the call returns true. Each point becomes a brush or erase segment, a flood fill bounded
 * by dark wall pixels of the base, or a text stamp from Font. Snapshot and Restore let a caller
 * skip replay while the log counts still match. The flood and wall scratch arrays are static and
 * shared by every canvas.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace MuchBetterEmotes
{
    internal sealed class InkCanvas
    {
        /// <summary>
        /// A point costs PointCost + RowCost × rows touched + painted pixels &gt;&gt; PixelShift; a
        /// segment over 5 rows that paints 40 pixels costs 7 + 35 + 5 = 47.
        /// </summary>
        private const int PointCost = 7;
        private const int RowCost = 7;
        private const int PixelShift = 3;

        /// <summary>
        /// Disc half-widths indexed by brush size, then by row distance from the centre; size 5 has
        /// radius 2 and half-widths 2, 2, 1 at distances 0, 1, 2.
        /// </summary>
        private static readonly int[][] _discs = CreateDiscs();
        /// <summary>
        /// Wall mask cached against the last base array reference. A different array rebuilds it,
        /// while the same array is not rescanned even if its contents changed.
        /// </summary>
        private static bool[] _wallMask = Array.Empty<bool>();
        private static uint[] _wallSource;
        /// <summary>
        /// A pixel counts as visited when its entry equals the current fill's stamp, so each fill
        /// takes a fresh stamp and skips clearing the array.
        /// </summary>
        private static int[] _seen = Array.Empty<int>();
        private static int[] _stack = new int[256];
        private static int _stamp;

        private readonly uint[] _base;
        private readonly bool[] _wall;
        /// <summary>
        /// Set by PaintPoint for fills and text stamps so that StepReplay reads the clock right
        /// after these costly points.
        /// </summary>
        private bool _filled;
        private uint[] _snap;
        private int _next;
        private int _snapStrokes;
        private int _snapPoints;
        private bool _snapValid;

        public InkCanvas(int width, int height, uint[] basePixels)
        {
            Width = width;
            Height = height;
            _base = basePixels;
            _wall = GetWalls(basePixels);
            Pixels = new uint[width * height];
            Array.Copy(basePixels, Pixels, Pixels.Length);
        }

        /// <summary>
        /// Timestamp source for replay deadlines; a deadline passed to StepReplay must use its
        /// units.
        /// </summary>
        public static Func<long> Clock { get; set; } = Stopwatch.GetTimestamp;

        public int Width { get; }

        public int Height { get; }

        public uint[] Pixels { get; }

        public GlyphFont Font { get; set; }

        public bool Dirty { get; set; }

        public bool Replaying { get; private set; }

        public int Painted
        {
            get { return _next; }
        }

        /// <summary>
        /// Maps a pixel coordinate in 0..size-1 onto 0..65535, clamping values above the top and
        /// sending negatives and NaN to 0. With size 101, pixel 50 gives 32767.5, which rounds to
        /// the even 32768, and ToPixel maps that back to 50.
        /// </summary>
        public static ushort ToUnit(float pixel, int size)
        {
            double unit = Math.Round(pixel / (double)(size - 1) * 65535d);
            if (unit >= 65535d)
            {
                return 65535;
            }
            if (!(unit > 0d))
            {
                return 0;
            }
            return (ushort)unit;
        }

        public static int ToPixel(ushort unit, int size)
        {
            return (int)Math.Round(unit * (size - 1) / 65535d);
        }

        /// <summary>
        /// Also discards any snapshot, so Restore fails until Snapshot is called again.
        /// </summary>
        public void StartReplay()
        {
            Array.Copy(_base, Pixels, Pixels.Length);
            _next = 0;
            _snapValid = false;
            Replaying = true;
        }

        /// <summary>
        /// Paints while budget stays positive, so a call that starts with budget above zero paints
        /// at least one point, and budget can end negative. A zero deadline disables the clock;
        /// otherwise the clock is read every ClockEvery points or after a fill or text point.
        /// Returns false while points remain, and Dirty is raised only once every point is painted.
        /// </summary>
        public bool StepReplay(DrawLog log, ref int budget, long deadline = 0L)
        {
            if (!Replaying)
            {
                return true;
            }
            int steps = 0;
            while (_next < log.PointCount && budget > 0)
            {
                _filled = false;
                budget -= PaintPoint(log, _next);
                _next++;
                if (deadline != 0L && (++steps % Constants.Replay.ClockEvery == 0 || _filled) && Clock() >= deadline)
                {
                    break;
                }
            }
            if (_next < log.PointCount)
            {
                return false;
            }
            Replaying = false;
            Dirty = true;
            return true;
        }

        /// <summary>
        /// Continues from _next without resetting the pixels, so only points added since the last
        /// paint are drawn.
        /// </summary>
        public bool PaintNew(DrawLog log, ref int budget, long deadline = 0L)
        {
            Replaying = true;
            return StepReplay(log, ref budget, deadline);
        }

        /// <summary>
        /// Records the pixels together with the log counts they reflect; the buffer is allocated
        /// once and then reused.
        /// </summary>
        public void Snapshot(int strokes, int points)
        {
            if (_snap == null)
            {
                _snap = new uint[Pixels.Length];
            }
            Array.Copy(Pixels, _snap, Pixels.Length);
            _snapStrokes = strokes;
            _snapPoints = points;
            _snapValid = true;
        }

        /// <summary>
        /// Succeeds only when no replay is running and the log has exactly the stroke and point
        /// counts recorded by Snapshot. The snapshot serves once and is then invalidated.
        /// </summary>
        public bool Restore(DrawLog log)
        {
            if (!_snapValid || Replaying || log.StrokeCount != _snapStrokes || log.PointCount != _snapPoints)
            {
                return false;
            }
            Array.Copy(_snap, Pixels, Pixels.Length);
            _next = _snapPoints;
            _snapValid = false;
            Dirty = true;
            return true;
        }

        /// <summary>
        /// Uses the same early rejections as Flood, so a true result means Flood will paint at
        /// least the start pixel.
        /// </summary>
        public bool CanFill(int x, int y, uint color)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                return false;
            }
            int index = y * Width + x;
            if (_wall[index])
            {
                return false;
            }
            uint current = Pixels[index];
            return current == _base[index] || current != color;
        }

        /// <summary>
        /// Scanline fill. An empty seed, one still equal to the base, fills every connected pixel
        /// that still equals the base. A painted seed fills connected pixels of its own color that
        /// differ from the base. Walls stop both kinds, connectivity is four-way, and rows returns
        /// the vertical extent of the filled area.
        /// </summary>
        public int Flood(int x, int y, uint color, out int rows)
        {
            rows = 0;
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                return 0;
            }
            int start = y * Width + x;
            if (_wall[start])
            {
                return 0;
            }
            uint seed = Pixels[start];
            bool empty = seed == _base[start];
            if (!empty && seed == color)
            {
                return 0;
            }
            if (_seen.Length < Pixels.Length)
            {
                _seen = new int[Pixels.Length];
                _stamp = 0;
            }
            if (_stamp == int.MaxValue)
            {
                Array.Clear(_seen, 0, _seen.Length);
                _stamp = 0;
            }
            int stamp = ++_stamp;
            int minRow = y;
            int maxRow = y;
            int painted = 0;
            int count = 0;
            _stack[count++] = start;
            while (count > 0)
            {
                // A pushed index can already lie inside a span painted later, so it is checked
                // again when popped.
                int index = _stack[--count];
                if (!Matches(index, empty, seed, stamp))
                {
                    continue;
                }
                int row = index / Width;
                int rowStart = row * Width;
                int left = index - rowStart;
                int right = left;
                while (left > 0 && Matches(rowStart + left - 1, empty, seed, stamp))
                {
                    left--;
                }
                while (right < Width - 1 && Matches(rowStart + right + 1, empty, seed, stamp))
                {
                    right++;
                }
                // Marking is needed when the fill color equals the base: painted pixels would
                // still match, and the fill would revisit them without end.
                for (int i = rowStart + left; i <= rowStart + right; i++)
                {
                    _seen[i] = stamp;
                    Pixels[i] = color;
                }
                painted += right - left + 1;
                if (row < minRow)
                {
                    minRow = row;
                }
                if (row > maxRow)
                {
                    maxRow = row;
                }
                // Scans the row above and then the row below, pushing one seed for each run of
                // matching pixels under this span.
                for (int next = row - 1; next <= row + 1; next += 2)
                {
                    if (next < 0 || next >= Height)
                    {
                        continue;
                    }
                    int nextStart = next * Width;
                    bool previous = false;
                    for (int column = left; column <= right; column++)
                    {
                        bool match = Matches(nextStart + column, empty, seed, stamp);
                        if (match && !previous)
                        {
                            if (count == _stack.Length)
                            {
                                Array.Resize(ref _stack, count * 2);
                            }
                            _stack[count++] = nextStart + column;
                        }
                        previous = match;
                    }
                }
            }
            rows = maxRow - minRow + 1;
            return painted;
        }

        public int Segment(int x0, int y0, int x1, int y1, int size, uint color, bool erase)
        {
            return DrawSegment(x0, y0, x1, y1, size, color, erase, out _);
        }

        /// <summary>
        /// Paints a capsule of width size around the segment. On each row the x-range is the union
        /// of the two end discs and the band along the segment, clipped to the canvas. Erase copies
        /// the base span back instead of filling with color. Longs keep the coordinate arithmetic
        /// from overflowing, and size must be a valid index into _discs.
        /// </summary>
        private int DrawSegment(int x0, int y0, int x1, int y1, int size, uint color, bool erase, out int rows)
        {
            int radius = size >> 1;
            int top = (int)Math.Max((long)Math.Min(y0, y1) - radius, 0L);
            int bottom = (int)Math.Min((long)Math.Max(y0, y1) + radius, Height - 1);
            rows = (int)Math.Max((long)bottom - top + 1L, 0L);
            long dx = (long)x1 - x0;
            long dy = (long)y1 - y0;
            long lengthSquared = dx * dx + dy * dy;
            // reach is (size/2)·√lengthSquared, the band half-width scaled by the segment length,
            // which keeps the band test in integers.
            long reach = IntSqrt((long)size * size * lengthSquared / 4L);
            int[] disc = _discs[size];
            int painted = 0;
            for (int row = top; row <= bottom; row++)
            {
                long offset = (long)row - y0;
                long distance0 = Math.Abs(offset);
                long distance1 = Math.Abs((long)row - y1);
                long low = long.MaxValue;
                long high = long.MinValue;
                if (distance0 <= radius)
                {
                    long half = disc[distance0];
                    low = x0 - half;
                    high = x0 + half;
                }
                if (distance1 <= radius)
                {
                    long half = disc[distance1];
                    low = Math.Min(low, x1 - half);
                    high = Math.Max(high, x1 + half);
                }
                if (lengthSquared > 0L && TryBand(dx, dy, lengthSquared, reach, offset, out long bandLow, out long bandHigh))
                {
                    low = Math.Min(low, x0 + bandLow);
                    high = Math.Max(high, x0 + bandHigh);
                }
                low = Math.Max(low, 0L);
                high = Math.Min(high, Width - 1);
                if (low <= high)
                {
                    int index = row * Width + (int)low;
                    int length = (int)(high - low) + 1;
                    if (erase)
                    {
                        Array.Copy(_base, index, Pixels, index, length);
                    }
                    else
                    {
                        Array.Fill(Pixels, color, index, length);
                    }
                    painted += length;
                }
            }
            return painted;
        }

        /// <summary>
        /// A FillSize stroke floods at the point, and a negative color erases. Text sizes stamp the
        /// whole string at the stroke's first point and charge 1 for each later point. Other sizes
        /// draw a segment from the previous point, or a dot at the stroke's first point.
        /// </summary>
        private int PaintPoint(DrawLog log, int point)
        {
            int stroke = log.StrokeOf(point);
            int color = log.StrokeColor(stroke);
            bool erase = color < 0;
            uint pixel = erase ? 0u : ColorMath.ToPixel(color);
            int size = log.StrokeSize(stroke);
            int x = ToPixel(log.X(point), Width);
            int y = ToPixel(log.Y(point), Height);
            int rows;
            if (size == Constants.Brush.FillSize)
            {
                _filled = true;
                int filled = Flood(x, y, pixel, out rows);
                return PointCost + RowCost * rows + (filled >> PixelShift);
            }
            bool first = log.StrokeStart(stroke) == point;
            if (DrawLog.IsText(size))
            {
                if (!first)
                {
                    return 1;
                }
                _filled = true;
                int stamped = Stamp(log, stroke, pixel, x, y, out rows);
                return PointCost + RowCost * rows + (stamped >> PixelShift);
            }
            int fromX = first ? x : ToPixel(log.X(point - 1), Width);
            int fromY = first ? y : ToPixel(log.Y(point - 1), Height);
            int painted = DrawSegment(fromX, fromY, x, y, size, pixel, erase, out rows);
            return PointCost + RowCost * rows + (painted >> PixelShift);
        }

        /// <summary>
        /// Text runs right from x, with y as its bottom row: glyph row 0 lands on y and later glyph
        /// rows go upward. Each glyph pixel becomes a scale × scale block. Character codes sit two
        /// per point after the stroke's first point, even indexes in X and odd in Y, so index 3
        /// reads Y of point start + 2. Nothing is drawn when Font is null.
        /// </summary>
        private int Stamp(DrawLog log, int stroke, uint pixel, int x, int y, out int rows)
        {
            rows = 0;
            GlyphFont font = Font;
            if (font == null)
            {
                return 0;
            }
            int size = log.StrokeSize(stroke);
            int length = DrawLog.TextLength(size);
            int scale = DrawLog.TextScale(size);
            int start = log.StrokeStart(stroke);
            int advance = Constants.Glyph.Width * scale;
            // Counts the canvas rows the text block covers after clipping.
            rows = Math.Max(Math.Min(y + 1, Height) - Math.Max(y - Constants.Glyph.Height * scale + 1, 0), 0);
            int painted = 0;
            for (int index = 0; index < length; index++)
            {
                int left = x + index * advance;
                if (left >= Width)
                {
                    break;
                }
                if (left + advance <= 0)
                {
                    continue;
                }
                int code = (index & 1) == 0 ? log.X(start + 1 + (index >> 1)) : log.Y(start + 1 + (index >> 1));
                for (int glyphY = 0; glyphY < Constants.Glyph.Height; glyphY++)
                {
                    for (int glyphX = 0; glyphX < Constants.Glyph.Width; glyphX++)
                    {
                        if (!font.IsInk(code, glyphX, glyphY))
                        {
                            continue;
                        }
                        for (int dy = 0; dy < scale; dy++)
                        {
                            int row = y - glyphY * scale - dy;
                            if (row < 0 || row >= Height)
                            {
                                continue;
                            }
                            for (int dx = 0; dx < scale; dx++)
                            {
                                int column = left + glyphX * scale + dx;
                                if (column >= 0 && column < Width)
                                {
                                    Pixels[row * Width + column] = pixel;
                                    painted++;
                                }
                            }
                        }
                    }
                }
            }
            return painted;
        }

        /// <summary>
        /// Wall pixels and pixels already painted by this fill never match; any other pixel follows
        /// Flood's empty or painted rule.
        /// </summary>
        private bool Matches(int at, bool empty, uint seed, int stamp)
        {
            if (_wall[at] || _seen[at] == stamp)
            {
                return false;
            }
            uint current = Pixels[at];
            if (empty)
            {
                return current == _base[at];
            }
            return current == seed && current != _base[at];
        }

        /// <summary>
        /// The weights for the low, middle and high color bytes sum to 256, so the shift keeps luma
        /// in 0..255. Three bytes of 100 give 25600 &gt;&gt; 8 = 100, and any pixel darker than
        /// WallLuma becomes a wall.
        /// </summary>
        private static bool[] GetWalls(uint[] basePixels)
        {
            if (_wallSource == basePixels && _wallMask.Length == basePixels.Length)
            {
                return _wallMask;
            }
            bool[] walls = new bool[basePixels.Length];
            for (int i = 0; i < walls.Length; i++)
            {
                uint value = basePixels[i];
                uint luma = (54u * (value & 255u) + 183u * ((value >> 8) & 255u) + 19u * ((value >> 16) & 255u)) >> 8;
                walls[i] = luma < Constants.Brush.WallLuma;
            }
            _wallSource = basePixels;
            _wallMask = walls;
            return walls;
        }

        /// <summary>
        /// With u = x - x0, a pixel lies in the band when u·dx + offset·dy is in 0..len and u·dy -
        /// offset·dx is within ±reach. For (0,0) to (10,0) with size 4, len is 100 and reach is 20.
        /// At offset 2 this gives u in 0..10, and |−20| ≤ 20 passes.
        /// </summary>
        private static bool TryBand(long dx, long dy, long len, long reach, long offset, out long low, out long high)
        {
            low = long.MinValue;
            high = long.MaxValue;
            return Narrow(dx, -offset * dy, len - offset * dy, ref low, ref high)
                && Narrow(dy, offset * dx - reach, offset * dx + reach, ref low, ref high)
                && low <= high;
        }

        /// <summary>
        /// Intersects [low, high] with the integers u where min ≤ u·step ≤ max. A zero step does
        /// not depend on u, so the test holds only when 0 lies in min..max. A negative step is made
        /// positive by negating and swapping the bounds.
        /// </summary>
        private static bool Narrow(long step, long min, long max, ref long low, ref long high)
        {
            if (step == 0L)
            {
                return min <= 0L && max >= 0L;
            }
            if (step < 0L)
            {
                step = -step;
                long oldMin = min;
                min = -max;
                max = -oldMin;
            }
            low = Math.Max(low, CeilDiv(min, step));
            high = Math.Min(high, FloorDiv(max, step));
            return true;
        }

        /// <summary>
        /// Rounds toward negative infinity for a positive step, so -7 / 2 gives -4 where C#
        /// division gives -3; CeilDiv rounds up, giving -3 and 4 for 7 / 2.
        /// </summary>
        private static long FloorDiv(long value, long step)
        {
            if (value < 0L)
            {
                return -((-value + step - 1L) / step);
            }
            return value / step;
        }

        private static long CeilDiv(long value, long step)
        {
            if (value <= 0L)
            {
                return -(-value / step);
            }
            return (value + step - 1L) / step;
        }

        /// <summary>
        /// Floor square root. The double estimate is corrected in both directions by comparing
        /// against value / root, so root squared is never computed and cannot overflow.
        /// </summary>
        private static long IntSqrt(long value)
        {
            if (value <= 0L)
            {
                return 0L;
            }
            long root = (long)Math.Sqrt(value);
            while (root > value / root)
            {
                root--;
            }
            while (root + 1L <= value / (root + 1L))
            {
                root++;
            }
            return root;
        }

        /// <summary>
        /// Each entry is floor(√((size² − 4dy²)/4)), the integer half-width of a disc of diameter
        /// size at row distance dy, for every size from 0 to MaxSize.
        /// </summary>
        private static int[][] CreateDiscs()
        {
            int[][] discs = new int[Constants.Draw.MaxSize + 1][];
            for (int size = 0; size < discs.Length; size++)
            {
                int radius = size >> 1;
                discs[size] = new int[radius + 1];
                for (int dy = 0; dy <= radius; dy++)
                {
                    discs[size][dy] = (int)IntSqrt(((long)size * size - 4L * dy * dy) / 4L);
                }
            }
            return discs;
        }
    }
}
