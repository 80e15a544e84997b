using System;

namespace MuchBetterEmotes;

// A player starting an emote, or stopping it (Emote 0).
[Serializable]
public struct StartData
{
    // Wire ids: crossing the network, so never renumbered (see EmoteDefs).
    public int Player;
    public int Emote;

    public StartData(int player, int emote)
    {
        Player = player;
        Emote = emote;
    }

    /// <summary>
    /// Only checks the range; whether the index names a real player is checked on receipt.
    /// </summary>
    public bool IsValid => Player >= 0 && EmoteDefs.IsWireId(Emote);
}

// A batch of strokes drawn in one go, kept as flat arrays.
[Serializable]
public struct StrokeData
{
    public int Player;

    // The first points continue the player's open log instead of starting a new stroke.
    public bool Continue;

    /// <summary>
    /// Starts holds the first point index of each stroke, rising strictly; Colors and Sizes have
    /// one entry per stroke.
    /// </summary>
    public int[] Starts;
    public int[] Colors;
    public byte[] Sizes;

    // The points, one array per axis.
    public ushort[] X;
    public ushort[] Y;

    public StrokeData(int player, bool extend, int[] starts, int[] colors, byte[] sizes, ushort[] x, ushort[] y)
    {
        Player = player;
        Continue = extend;
        Starts = starts;
        Colors = colors;
        Sizes = sizes;
        X = x;
        Y = y;
    }

    // A message from the network is not trusted, so it is checked before it is applied.
    internal bool IsValid(DrawLog log)
    {
        if (Starts == null || Colors == null || Sizes == null || X == null || Y == null)
        {
            return false;
        }

        // Between 1 and 255 points per message, with the same number of X and Y values.
        int points = X.Length;
        int strokes = Starts.Length;
        if (points < 1 || points > Constants.Sync.ChunkSize || Y.Length != points)
        {
            return false;
        }

        if (Colors.Length != strokes || Sizes.Length != strokes)
        {
            return false;
        }

        // A new batch must start a stroke at point 0. A continued batch needs an open log, and may
        // hold no stroke starts at all.
        if (Continue ? !log.Open : strokes == 0 || Starts[0] != 0)
        {
            return false;
        }

        int last = -1;
        for (int i = 0; i < strokes; i++)
        {
            if (Starts[i] <= last
                || Starts[i] >= points
                || !DrawLog.IsValidStroke(Colors[i], Sizes[i]))
            {
                return false;
            }

            last = Starts[i];

            // Size 1 and text strokes have a fixed number of points.
            int end = i + 1 < strokes ? Starts[i + 1] : points;
            if ((Sizes[i] == Constants.Brush.FillSize || DrawLog.IsText(Sizes[i]))
                && end - Starts[i] != DrawLog.StrokePoints(Sizes[i]))
            {
                return false;
            }
        }

        // It must also fit in what the log has left.
        return log.PointCount + points <= log.Capacity;
    }
}
