using System.Collections.Generic;

// Builds the pending draw messages from local strokes, mirroring DrawLog. A stroke joins the open
// stroke message while it has room, otherwise a new message is opened; undo and clear are messages of their own.

namespace MuchBetterEmotes;

internal sealed class DrawWriter
{
    private readonly List<Entry> _entries = new();
    private readonly List<ushort> _x = new();
    private readonly List<ushort> _y = new();
    private readonly List<int> _colors = new();
    private readonly List<byte> _sizes = new();
    private readonly List<int> _starts = new();

    /// <summary>The player the pending message is for.</summary>
    public int Player { get; private set; }

    public int Count => _entries.Count;

    public DrawKind GetKind(int message) => _entries[message].Kind;

    public StrokeData GetMessage(int message)
    {
        Entry entry = _entries[message];

        // Each message gets its own arrays copied from the shared lists, so later writes to the
        // lists don't change a message already built.
        int[] strokeStart = new int[entry.StrokeCount];
        int[] strokeColor = new int[entry.StrokeCount];
        byte[] strokeSize = new byte[entry.StrokeCount];
        ushort[] strokeX = new ushort[entry.PointCount];
        ushort[] strokeY = new ushort[entry.PointCount];

        // Stroke starts are offsets into the message's own points, not the shared lists. A stroke
        // opened after 3 points in that message stores 3.
        _starts.CopyTo(entry.StrokeStart, strokeStart, 0, entry.StrokeCount);
        _colors.CopyTo(entry.StrokeStart, strokeColor, 0, entry.StrokeCount);
        _sizes.CopyTo(entry.StrokeStart, strokeSize, 0, entry.StrokeCount);
        _x.CopyTo(entry.PointStart, strokeX, 0, entry.PointCount);
        _y.CopyTo(entry.PointStart, strokeY, 0, entry.PointCount);

        // Continue tells the receiver that the first points carry on the previous message's last
        // stroke and do not begin a new one.
        return new StrokeData(Player, entry.Continue, strokeStart, strokeColor, strokeSize, strokeX, strokeY);
    }

    public void Start(int player)
    {
        Player = player;
        // Start drops everything pending without a clear, unlike Reset.
        Drop();
    }

    /// <summary>Drops what is pending and queues a full clear.</summary>
    public void Reset()
    {
        Drop();
        _entries.Add(new Entry { Kind = DrawKind.Clear });
    }

    /// <summary>Begins a stroke - the color, size and first point. Joins the open message while it has room for the stroke's start.</summary>
    public void Begin(int color, int size, ushort x, ushort y)
    {
        // A new stroke starts a new message unless the open one has room for the points
        // StrokePoints(size) returns for this size, so a short stroke isn't split away from its
        // start.
        int index = OpenChunk(false, DrawLog.StrokePoints(size));
        Entry entry = _entries[index];

        _colors.Add(color);
        // The cast keeps the low 8 bits; callers keep sizes within a byte.
        _sizes.Add((byte)size);
        _starts.Add(entry.PointCount);
        _x.Add(x);
        _y.Add(y);
        entry.StrokeCount++;
        entry.PointCount++;
        _entries[index] = entry;
    }

    /// <summary>Adds a point to the current stroke, opening a message to continue in once the last is full.</summary>
    public void Point(ushort x, ushort y)
    {
        // extend marks any new message as a continuation of the stroke already open.
        int index = OpenChunk(true, 1);
        Entry entry = _entries[index];

        _x.Add(x);
        _y.Add(y);
        entry.PointCount++;
        _entries[index] = entry;
    }

    public void AddStroke(Stroke stroke)
    {
        // Points follow the stroke's first one in order, with index 0 always as Begin.
        Begin(stroke.Color, stroke.Size, stroke.X[0], stroke.Y[0]);
        for (int i = 1; i < stroke.X.Length; i++)
            Point(stroke.X[i], stroke.Y[i]);
    }

    public void Undo()
    {
        _entries.Add(new Entry { Kind = DrawKind.Undo });
    }

    public void Clear()
    {
        _entries.Add(new Entry { Kind = DrawKind.Clear });
    }

    /// <summary>Resets the pending messages to a clear followed by the whole of <paramref name="log"/>.</summary>
    public void AddLog(DrawLog log)
    {
        // The clear comes first, so the receiver wipes the sign before the whole log is replayed
        // onto it.
        Reset();
        for (int stroke = 0; stroke < log.StrokeCount; stroke++)
            AddStroke(log.GetStroke(stroke));
    }

    private void Drop()
    {
        _entries.Clear();
        _x.Clear();
        _y.Clear();
        _colors.Clear();
        _sizes.Clear();
        _starts.Clear();
    }

    /// <summary>The message the next points go into - the open stroke message, while it has room for <paramref name="need"/> more points, else a new one.</summary>
    private int OpenChunk(bool extend, int need)
    {
        int index = _entries.Count - 1;
        // 255 points at most per stroke message. At 250 points, a 6-point need opens a new
        // message. Undo and clear entries always break the chain, so strokes after them never join
        // a message before them.
        if (index >= 0 && _entries[index].Kind == DrawKind.Stroke &&
            _entries[index].PointCount + need <= Constants.Sync.ChunkSize)
            return index;

        _entries.Add(new Entry
        {
            Kind = DrawKind.Stroke,
            Continue = extend,
            PointStart = _x.Count,
            StrokeStart = _starts.Count,
        });
        return _entries.Count - 1;
    }

    private struct Entry
    {
        public DrawKind Kind;

        public bool Continue;
        public int PointStart;
        public int PointCount;
        public int StrokeStart;
        public int StrokeCount;
    }
}
