using System;
using UnityEngine;

namespace MuchBetterEmotes
{
    // The whole log in its own terms, colors as strings and sizes as radii. It
    // is written by JsonUtility, and the file belongs to the player, so it is
    // checked before a line of it is trusted.
    [Serializable]
    internal sealed class DrawingData
    {
        /// <summary>
        /// Files whose Version is above this are left untouched rather than read.
        /// </summary>
        public const int Current = 1;
        /// <summary>
        /// The flat arrays inside one object need two levels; four leaves room for none deeper.
        /// </summary>
        public const int MaxDepth = 4;

        public int Version = Current;
        public string[] Colors = Array.Empty<string>();
        public float[] Radii = Array.Empty<float>();
        public bool[] Erase = Array.Empty<bool>();
        public int[] Counts = Array.Empty<int>();
        public int[] X = Array.Empty<int>();
        public int[] Y = Array.Empty<int>();
        public string PenColor = "";
        public float PenRadius;
        public float EraserRadius;

        public enum Result { Ok, Newer, Bad }

        public static DrawingData From(DrawLog log, Pen pen)
        {
            int count = log.StrokeCount;
            var data = new DrawingData
            {
                Colors = new string[count],
                Radii = new float[count],
                Erase = new bool[count],
                Counts = new int[count],
                X = new int[log.PointCount],
                Y = new int[log.PointCount],
                PenColor = ColorMath.ToHex(pen.Color),
                PenRadius = pen.Size / 2f,
                EraserRadius = pen.EraseSize / 2f,
            };
            int index = 0;
            for (int s = 0; s < count; s++)
            {
                Stroke stroke = log.GetStroke(s);
                // Erasers carry -1 as color, which is written as black with Erase set, and read
                // back as -1.
                data.Colors[s] = ColorMath.ToHex(stroke.Color < 0 ? 0 : stroke.Color);
                // Sizes are stored as diameters and saved as radii, so 6 becomes 3.
                data.Radii[s] = stroke.Size / 2f;
                data.Erase[s] = stroke.Color < 0;
                data.Counts[s] = stroke.X.Length;
                for (int p = 0; p < stroke.X.Length; p++)
                {
                    data.X[index] = stroke.X[p];
                    data.Y[index] = stroke.Y[p];
                    index++;
                }
            }
            return data;
        }

        // A changed log should be saved, and an unchanged one should not be
        // written every time a book closes. 32 bit FNV over every stroke.
        public static int Hash(DrawLog log, Pen pen)
        {
            unchecked
            {
                // FNV-1a offset basis; the prime 16777619 multiplies after each xor, wrapping in
                // unchecked arithmetic.
                int hash = (int)2166136261;
                hash = (hash ^ pen.Color) * 16777619;
                hash = (hash ^ pen.Size) * 16777619;
                hash = (hash ^ pen.EraseSize) * 16777619;
                hash = (hash ^ log.StrokeCount) * 16777619;
                for (int s = 0; s < log.StrokeCount; s++)
                {
                    hash = (hash ^ log.StrokeColor(s)) * 16777619;
                    hash = (hash ^ log.StrokeSize(s)) * 16777619;
                    hash = (hash ^ log.StrokeStart(s)) * 16777619;
                }
                // Points are hashed after strokes, so moving a point between strokes still changes
                // the starts that were hashed.
                for (int p = 0; p < log.PointCount; p++)
                {
                    hash = (hash ^ log.X(p)) * 16777619;
                    hash = (hash ^ log.Y(p)) * 16777619;
                }
                return hash;
            }
        }

        // A file from a newer version is left alone rather than half applied, so
        // nothing is lost to an older one.
        public Result CopyTo(DrawLog target)
        {
            if (Version > Current) return Result.Newer;
            if (Version != Current || Colors == null || Radii == null || Erase == null
                || Counts == null || X == null || Y == null) return Result.Bad;
            int n = Counts.Length;
            if (Colors.Length != n || Radii.Length != n || Erase.Length != n) return Result.Bad;
            // Summed in long so many large counts cannot wrap past the point arrays' length.
            long points = 0;
            foreach (int count in Counts)
            {
                if (count < 1) return Result.Bad;
                points += count;
            }
            if (X.Length != points || Y.Length != points) return Result.Bad;

            // Built into a fresh log and copied only when every stroke passes, so a bad file
            // leaves the target as it was.
            var log = new DrawLog(target.Capacity);
            int first = 0;
            for (int s = 0; s < n; s++)
            {
                if (!Replay(s, first, log)) return Result.Bad;
                first += Counts[s];
            }
            target.CopyFrom(log);
            return Result.Ok;
        }

        public Result Load(DrawLog target, Pen pen)
        {
            Result result = CopyTo(target);
            if (result == Result.Ok && pen != null) ApplyPen(pen);
            return result;
        }

        public void ApplyPen(Pen pen)
        {
            // Each pen setting is taken only when valid, and otherwise the current pen keeps its
            // value.
            if (ColorMath.TryParseHex(PenColor, out int color) && DrawLog.IsValidStroke(color, Constants.Draw.MinSize))
                pen.Color = color;
            if (TryGetSize(PenRadius, out int size) && size >= Constants.Draw.MinSize && size <= Constants.Draw.MaxSize)
                pen.Size = size;
            if (TryGetSize(EraserRadius, out int erase) && erase >= Constants.Draw.MinSize && erase <= Constants.Draw.MaxSize)
                pen.EraseSize = erase;
        }

        // JsonUtility reads any nesting it is given, so one that names a thousand
        // levels would run out of the call stack. The file is one line of a flat
        // structure, so anything much deeper than its own shape is refused
        // before it has been read.
        public static bool IsTooDeep(string json)
        {
            int depth = 0;
            bool inString = false;
            bool escaped = false;
            foreach (char letter in json)
            {
                if (inString)
                {
                    // Brackets inside a quoted string, or after a backslash in one, are not
                    // counted.
                    if (escaped) escaped = false;
                    else if (letter == '\\') escaped = true;
                    else if (letter == '"') inString = false;
                }
                else if (letter == '"') inString = true;
                else if (letter == '[' || letter == '{')
                {
                    depth++;
                    if (depth > MaxDepth) return true;
                }
                else if ((letter == ']' || letter == '}') && depth > 0) depth--;
            }
            return false;
        }

        private static bool TryGetSize(float radius, out int size)
        {
            size = 0;
            if (float.IsNaN(radius) || float.IsInfinity(radius)
                || radius < 0f || radius > 127.5f) return false;
            size = (int)Math.Round(radius * 2);
            return DrawLog.IsValidStroke(0, size);
        }

        private bool Replay(int stroke, int first, DrawLog log)
        {
            if (!TryGetSize(Radii[stroke], out int size)) return false;
            int color = -1;
            if (!Erase[stroke] && !ColorMath.TryParseHex(Colors[stroke], out color)) return false;
            var strokeData = new Stroke(color, size, Counts[stroke]);
            for (int p = 0; p < strokeData.X.Length; p++)
            {
                int x = X[first + p];
                int y = Y[first + p];
                // Coordinates are stored as ushort, so anything outside 0..65535 rejects the whole
                // stroke.
                if (x < 0 || x > ushort.MaxValue || y < 0 || y > ushort.MaxValue) return false;
                strokeData.X[p] = (ushort)x;
                strokeData.Y[p] = (ushort)y;
            }
            // A text stroke must hold all of its glyphs, so one left waiting is refused.
            return log.AddStroke(strokeData) && (!DrawLog.IsText(size) || !log.Open);
        }
    }
}
