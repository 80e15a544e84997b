using System;

namespace MuchBetterEmotes
{
    // One log per player slot.
    internal sealed class DrawBook
    {
        // The slots start small and grow with the largest player number seen.
        private readonly int _capacity;
        /// <summary>
        /// Spare log swapped with a live one on each applied packet, so no allocation happens per
        /// stroke.
        /// </summary>
        private DrawLog _scratch;
        private DrawLog[] _logs = new DrawLog[8];

        public DrawBook(int capacity)
        {
            _capacity = capacity;
            _scratch = new DrawLog(capacity);
        }

        public DrawLog Get(int player)
        {
            if (player >= _logs.Length)
                Array.Resize(ref _logs, Math.Max(player + 1, _logs.Length * 2));
            return _logs[player] ??= new DrawLog(_capacity);
        }

        // Apply one stroke that arrived over the network, all or nothing. A
        // packet that fails partway never reaches the live log that every sign
        // of the player reads from, so it cannot leave one twin fuller than
        // the other.
        public bool TryApply(StrokeData data, int playerCount, out int firstNew)
        {
            firstNew = 0;
            if (data.Player < 0 || data.Player >= playerCount) return false;
            DrawLog log = Get(data.Player);
            // Points from this index on are the ones the packet added, for redrawing only that
            // part.
            firstNew = log.PointCount;
            if (!data.IsValid(log)) return false;
            _scratch.CopyFrom(log);
            if (!Append(data, _scratch)) return false;
            _logs[data.Player] = _scratch;
            // The old live log becomes the next scratch; its contents are overwritten by CopyFrom
            // before use.
            _scratch = log;
            return true;
        }

        // Each command reports whether it changed anything, so the caller knows
        // when to send it.
        public bool TryUndo(int player, int playerCount)
        {
            if (player < 0 || player >= playerCount) return false;
            DrawLog log = Get(player);
            bool changed = log.StrokeCount > 0;
            // Undo on an empty log still closes any open stroke, which reports no change.
            log.Undo();
            return changed;
        }

        public bool TryClear(int player, int playerCount)
        {
            if (player < 0 || player >= playerCount) return false;
            DrawLog log = Get(player);
            bool changed = log.PointCount > 0;
            log.Clear();
            return changed;
        }

        public void ClearSlot(int player)
        {
            // Slots never seen are null and have nothing to clear; the array does not grow here.
            if (player >= 0 && player < _logs.Length) _logs[player]?.Clear();
        }

        public void ClearAll()
        {
            for (int i = 0; i < _logs.Length; i++) _logs[i]?.Clear();
        }

        private static bool Append(StrokeData data, DrawLog log)
        {
            int stroke = 0;
            for (int i = 0; i < data.X.Length; i++)
            {
                // Starts holds point indices in rising order; a point at the next start opens a
                // new stroke with that stroke's color and size.
                bool opens = stroke < data.Starts.Length && data.Starts[stroke] == i;
                bool ok = opens
                    ? log.Begin(data.Colors[stroke], data.Sizes[stroke], data.X[i], data.Y[i])
                    : log.Add(data.X[i], data.Y[i]);
                if (!ok) return false;   // a bad point stops the import, and the caller discards it all
                if (opens) stroke++;
            }
            return true;
        }
    }
}
