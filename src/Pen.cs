using System.Collections.Generic;

namespace MuchBetterEmotes {
    /// <summary>
    /// Pen state for one local player: tool, sizes, whether a stroke is in progress, and a redo
    /// stack of undone strokes. Drawing operations write to both the primary log and the pending
    /// writer in the same order.
    /// </summary>
    internal sealed class Pen {
        readonly List<Stroke> _redo = new List<Stroke>();
        float _time;
        float _x;
        float _y;

        public int Color { get; set; }
        public int Size { get; set; } = Constants.Brush.Size;
        public int EraseSize { get; set; } = Constants.Brush.EraseSize;
        public PenTool Tool { get; set; }
        public int TextScale { get; set; } = 1;
        public bool Down { get; private set; }

        /// <summary>
        /// Size for the current tool. Eraser and text keep their own values, so switching tools
        /// never changes the others; fill falls through to Size.
        /// </summary>
        public int ActiveSize {
            get {
                switch (Tool) {
                    case PenTool.Eraser:
                        return EraseSize;
                    case PenTool.Text:
                        return TextScale;
                    default:
                        return Size;
                }
            }
            set {
                switch (Tool) {
                    case PenTool.Eraser:
                        EraseSize = value;
                        break;
                    case PenTool.Text:
                        TextScale = value;
                        break;
                    default:
                        Size = value;
                        break;
                }
            }
        }

        // True when a new stroke began. `firstNew` is where the points the
        // press added start in the primary log — index them from there.
        public bool Press(DrawLog log, DrawWriter pending, float time,
            float x, float y, out int firstNew) {
            // Any press ends a stroke still held, so a missed release can't join two strokes.
            End();
            firstNew = log.PointCount;
            if (Tool == PenTool.Fill || Tool == PenTool.Text) return false;
            // Sub-two-pixel strokes aren't allowed; the point would be a
            // legal log point but indistinguishable from no ink at all.
            if (ActiveSize < Constants.Draw.MinSize) return false;
            // The eraser is stored as colour -1 rather than a palette colour.
            int color = Tool == PenTool.Eraser ? -1 : Color;
            int size = ActiveSize;
            // Coordinates are stored as 16-bit units scaled to the 512 by 340 canvas, not as
            // pixels.
            ushort ux = InkCanvas.ToUnit(x, Constants.Draw.Width);
            ushort uy = InkCanvas.ToUnit(y, Constants.Draw.Height);
            if (!log.Begin(color, size, ux, uy)) return false;
            // New ink forks history — the redo stack dies. Clear it only
            // once we know the stroke exists.
            _redo.Clear();
            pending.Begin(color, size, ux, uy);
            _time = time;
            _x = x;
            _y = y;
            Down = true;
            return true;
        }

        public bool Fill(DrawLog log, DrawWriter pending, float x, float y, out int firstNew) {
            End();
            firstNew = log.PointCount;
            ushort ux = InkCanvas.ToUnit(x, Constants.Draw.Width);
            ushort uy = InkCanvas.ToUnit(y, Constants.Draw.Height);
            // A fill is logged as a one-point stroke of size 1; Down stays false, so later moves
            // add nothing to it.
            if (!log.Begin(Color, Constants.Brush.FillSize, ux, uy)) return false;
            _redo.Clear();
            pending.Begin(Color, Constants.Brush.FillSize, ux, uy);
            return true;
        }

        // Text blocks are always placed as a new block, never added to an
        // in-progress one.
        public bool Text(DrawLog log, DrawWriter pending, string text, float x, float y,
            out int firstNew) {
            End();
            firstNew = log.PointCount;
            if (!GlyphFont.IsValidText(text)) return false;
            // Only scales 1 to 4 are accepted. The capacity is checked before Begin, so a block
            // too large for the log is refused whole and never left half-written.
            if (TextScale < 1 || TextScale > Constants.Draw.MaxScale) return false;
            int size = DrawLog.TextSize(text.Length, TextScale);
            if (log.PointCount + DrawLog.StrokePoints(size) > log.Capacity) return false;
            ushort ux = InkCanvas.ToUnit(x, Constants.Draw.Width);
            ushort uy = InkCanvas.ToUnit(y, Constants.Draw.Height);
            if (!log.Begin(Color, size, ux, uy)) return false;
            pending.Begin(Color, size, ux, uy);
            // Characters are packed two per point, one in each coordinate. For "abc" that gives
            // ('a','b') then ('c',0); an odd length is padded with 0.
            for (int i = 0; i < text.Length; i += 2) {
                var code = (ushort)(i + 1 < text.Length ? text[i + 1] : 0);
                log.Add(text[i], code);
                pending.Point(text[i], code);
            }
            // The redo stack is cleared only after the whole block is written.
            _redo.Clear();
            return true;
        }

        // A new point is taken at most every 1/30 s while the button is held,
        // and only once the cursor has moved 3 pixels.
        public bool Move(DrawLog log, DrawWriter pending, float time,
            float x, float y, out int firstNew) {
            firstNew = log.PointCount;
            // Comparing the squared distance with the squared move avoids a square root.
            if (!Down || time - _time < Constants.Draw.SampleInterval) return false;
            if (SqrDistance(x, y) < Constants.Brush.MinMove * Constants.Brush.MinMove) return false;

            // Time and position update only when a point is kept, so slow drags still reach the 3
            // px threshold.
            _time = time;
            _x = x;
            _y = y;
            return Add(log, pending, x, y);
        }

        public bool Release(DrawLog log, DrawWriter pending, float x, float y, out int firstNew) {
            firstNew = log.PointCount;
            if (!Down) return false;
            // Down is cleared before the final add, so the stroke ends even when that point is
            // dropped.
            Down = false;
            // Very fast motion can deliver points less than a pixel apart, so
            // the final point is optional; arriving at the start adds nothing.
            return SqrDistance(x, y) >= Constants.Brush.ReleaseMove * Constants.Brush.ReleaseMove && Add(log, pending, x, y);
        }

        public bool Undo(DrawLog log, DrawWriter pending) {
            End();
            if (log.StrokeCount == 0) return false;
            // The stroke is copied before log.Undo removes it; the order matters.
            _redo.Add(log.GetStroke(log.StrokeCount - 1));
            log.Undo();
            pending.Undo();
            return true;
        }

        public bool Redo(DrawLog log, DrawWriter pending, out int firstNew) {
            firstNew = log.PointCount;
            if (_redo.Count == 0) return false;
            Stroke stroke = _redo[_redo.Count - 1];
            // The capacity is checked before End, so a redo that doesn't fit leaves a held stroke
            // untouched and keeps the redo entry.
            if (log.PointCount + stroke.X.Length > log.Capacity) return false;
            End();
            if (!log.AddStroke(stroke)) return false;
            pending.AddStroke(stroke);
            // The entry is popped only after both logs have accepted it.
            _redo.RemoveAt(_redo.Count - 1);
            return true;
        }

        public void ClearRedo() {
            _redo.Clear();
        }

        public bool Clear(DrawLog log, DrawWriter pending) {
            End();
            _redo.Clear();
            if (log.StrokeCount == 0) return false;
            log.Clear();
            pending.Clear();
            return true;
        }

        public void End() {
            Down = false;
        }

        float SqrDistance(float x, float y) {
            float dx = x - _x;
            float dy = y - _y;
            return dx * dx + dy * dy;
        }

        bool Add(DrawLog log, DrawWriter pending, float x, float y) {
            ushort ux = InkCanvas.ToUnit(x, Constants.Draw.Width);
            ushort uy = InkCanvas.ToUnit(y, Constants.Draw.Height);
            // A full log ends the stroke, so later moves stop trying to append.
            if (!log.Add(ux, uy)) {
                End();
                return false;
            }
            pending.Point(ux, uy);
            return true;
        }
    }
}
