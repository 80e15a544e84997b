using UnityEngine;
using UnityEngine.UI;

namespace MuchBetterEmotes;

// The sign menu's drawing gallery: eight fixed slots, each with a thumbnail, a label and a
// Save/Load/Del row. The Drawings button toggles it open and closed.
//
// Save and Load ask for an armed second press when they would overwrite something, and Delete
// always does.
//
// Thumbnails are 128x85 textures, decoded on the Unity main thread one slot at a time and
// time-sliced per frame: the slot's file is replayed into a 512x340 paint, then downsampled
// into the slot's texture. The paint, the log and the pixel buffer are created on the first
// decode and shared after that.
internal sealed class GalleryTools
{
    private const string EmptyText = "Empty";
    private const string DamagedText = "Damaged";

    /// <summary>
    /// These are static, so they are shared by every GalleryTools instance.
    /// </summary>
    private static InkCanvas _ink;
    private static DrawLog _scratch;
    private static uint[] _pixels;

    private readonly Pen _pen;
    private readonly System.Func<int, bool> _load;
    private GameObject _root;
    private GameObject _drawingsLight;
    private readonly Slot[] _slots = new Slot[Constants.Draw.Slots];
    private readonly Texture2D[] _textures = new Texture2D[Constants.Draw.Slots];
    /// <summary>
    /// This is -1 when no decode is in progress. Otherwise it is the slot whose file is in _scratch
    /// and being replayed into _ink.
    /// </summary>
    private int _job = -1;

    public GalleryTools(Pen pen, System.Func<int, bool> load)
    {
        _pen = pen;
        _load = load;
    }

    public bool IsOpen { get; private set; }

    public int Index { get; set; }

    private enum Cell { Unknown, Empty, Ready, Damaged }

    // The Drawings button toggles the gallery; each slot's buttons act on their own slot.
    public void Bind(Transform content)
    {
        _root = content.Find("Gallery").gameObject;
        _drawingsLight = content.Find("Drawings/Highlight").gameObject;
        content.Find("Drawings").GetComponent<Button>().onClick.AddListener(Toggle);
        for (int index = 0; index < _slots.Length; index++)
        {
            // Each listener needs its own copy of the slot number. Lambdas capturing the loop
            // variable itself would all read 8 once the loop ends.
            int slot = index;
            _slots[index] = new Slot(content, index);
            _slots[index].Save.Button.onClick.AddListener(() => OnSave(slot));
            _slots[index].Load.Button.onClick.AddListener(() => OnLoad(slot));
            _slots[index].Delete.Button.onClick.AddListener(() => OnDelete(slot));
        }

        Close();
    }

    public void Toggle()
    {
        if (IsOpen) Close();
        else Open();
    }

    // Shows all eight slots; unread ones are filled in by the throttled decode in Render.
    public void Open()
    {
        if (IsOpen) return;
        IsOpen = true;
        // A stroke in progress is stopped where it is, then the gallery opens.
        _pen.End();
        _root.SetActive(true);
        _drawingsLight.SetActive(true);
        CreateTextures();
        for (int index = 0; index < _slots.Length; index++) Show(index);
    }

    public void Close()
    {
        // This is not guarded by IsOpen, so Bind can call it to start hidden. Cells and any decode
        // in progress are kept, and since Render only runs while open, a decode pauses here and
        // resumes on reopen.
        IsOpen = false;
        for (int index = 0; index < _slots.Length; index++) _slots[index].Reset();
        _root.SetActive(false);
        _drawingsLight.SetActive(false);
    }

    // Save needs a drawing on the board; Load needs a ready slot; Delete needs a ready or
    // damaged slot.
    public void Update(float now)
    {
        if (!IsOpen) return;
        bool hasDrawing = SignCanvases.Book.Get(Index).StrokeCount > 0;
        for (int index = 0; index < _slots.Length; index++)
        {
            Slot slot = _slots[index];
            slot.Refresh(now);
            slot.Save.Button.interactable = hasDrawing;
            slot.Load.Button.interactable = slot.Cell == Cell.Ready;
            slot.Delete.Button.interactable = slot.Cell == Cell.Ready || slot.Cell == Cell.Damaged;
        }

        Render();
    }

    public void Destroy()
    {
        // The gallery's own thumbnail textures only.
        for (int index = 0; index < _textures.Length; index++)
        {
            if (_textures[index] != null) Object.Destroy(_textures[index]);
        }
    }

    // All eight thumbnail textures (about 350 KB), created up front on gallery open rather than
    // on first fill.
    private void CreateTextures()
    {
        for (int index = 0; index < _textures.Length; index++)
        {
            if (_textures[index] != null) continue;
            // 128 x 85 x 4 bytes is 43,520 bytes per texture, or 348,160 for all eight. Clamp
            // keeps bilinear sampling from wrapping across the edges.
            var texture = new Texture2D(Constants.Panel.ThumbWidth, Constants.Panel.ThumbHeight, TextureFormat.RGBA32, false);
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            _textures[index] = texture;
            _slots[index].Thumb.texture = texture;
        }
    }

    private void Show(int index)
    {
        Slot slot = _slots[index];
        // Unknown slots keep the "Slot N" label with the thumbnail hidden until their decode
        // finishes.
        slot.Thumb.enabled = slot.Cell == Cell.Ready;
        slot.Label.text = slot.Cell switch
        {
            Cell.Empty => EmptyText,
            Cell.Damaged => DamagedText,
            _ => string.Format("Slot {0}", index + 1)
        };
    }

    private void SetCell(int index, Cell cell)
    {
        _slots[index].Cell = cell;
        Show(index);
    }

    // After a save or load failure the cell is stale until re-read. An in-flight decode of the
    // old bytes is dropped.
    private void Invalidate(int index)
    {
        if (_job == index) _job = -1;
        SetCell(index, Cell.Unknown);
    }

    // Decodes one Unknown slot at a time: reads its file, steps the replay for at most about
    // 1.2 ms a frame, then downsamples the 512x340 paint into the slot's thumbnail.
    private void Render()
    {
        if (_job < 0)
        {
            int next = -1;
            // The lowest-numbered Unknown slot is picked, so slots fill in order.
            for (int index = 0; index < _slots.Length && next < 0; index++)
            {
                if (_slots[index].Cell == Cell.Unknown) next = index;
            }
            if (next < 0) return;

            // Created on the first decode and kept for all later ones.
            _ink ??= new InkCanvas(Constants.Draw.Width, Constants.Draw.Height, AssetsLoader.BasePixels)
                { Font = AssetsLoader.Glyphs };
            _scratch ??= new DrawLog(Constants.Draw.MaxPoints);
            _pixels ??= new uint[Constants.Panel.ThumbWidth * Constants.Panel.ThumbHeight];

            // The log is emptied first so it holds only this slot's file.
            _scratch.Clear();
            DrawingFiles.Status status = DrawingFiles.Read(next, _scratch, null);
            if (status != DrawingFiles.Status.Ok)
            {
                // Only Empty (no file) shows Empty; any other failure shows as Damaged. No job starts, so
                // the failed read uses up this frame's Render call.
                SetCell(next, status == DrawingFiles.Status.Empty ? Cell.Empty : Cell.Damaged);
                return;
            }

            _ink.StartReplay();
            _job = next;
        }

        int perFrame = Constants.Replay.Budget;
        // With a Stopwatch.Frequency of 10,000,000 ticks per second, this deadline is 12,000 ticks
        // after now.
        long stop = InkCanvas.Clock() + (long)(Constants.Replay.StepTime * System.Diagnostics.Stopwatch.Frequency);
        // False means the replay is unfinished. _job stays set, and the next frame resumes it with
        // a fresh budget and deadline.
        if (!_ink.StepReplay(_scratch, ref perFrame, stop)) return;

        Texture2D texture = _textures[_job];
        // 512x340 to 128x85 is an exact factor of 4 on both axes, so each thumbnail pixel
        // corresponds to a 4x4 block of paint.
        ThumbMath.Downsample(_ink.Pixels, Constants.Draw.Width, Constants.Draw.Height, _pixels, Constants.Panel.ThumbWidth, Constants.Panel.ThumbHeight);
        // RGBA32 is four bytes per pixel, matching one uint per entry of the 10,880-entry buffer.
        texture.SetPixelData(_pixels, 0);
        texture.Apply(false);
        SetCell(_job, Cell.Ready);
        _job = -1;
    }

    private void OnSave(int index)
    {
        // Nothing to write when the board has no strokes; an occupied slot needs an armed press.
        DrawLog log = SignCanvases.Book.Get(Index);
        if (log.StrokeCount == 0) return;
        Slot slot = _slots[index];
        // Unknown counts as occupied too, so a slot not yet read also needs the armed press.
        if (!slot.Save.Press(Time.unscaledTime, slot.Cell != Cell.Empty)) return;
        // A successful write marks the slot Unknown, so its label and thumbnail are rebuilt from
        // the new file. A failed write leaves the cell unchanged.
        if (DrawingFiles.Write(index, log, _pen)) Invalidate(index);
    }

    // A ready slot loads onto the board and the menu closes; a failed load re-reads the slot.
    private void OnLoad(int index)
    {
        Slot slot = _slots[index];
        if (slot.Cell != Cell.Ready) return;

        // Loading over a board with a drawing needs an armed press.
        bool occupied = SignCanvases.Book.Get(Index).StrokeCount > 0;
        if (!slot.Load.Press(Time.unscaledTime, occupied)) return;
        if (_load(index)) Close();
        else Invalidate(index);
    }

    // Ready and damaged slots can be deleted, always with an armed press.
    private void OnDelete(int index)
    {
        Slot slot = _slots[index];
        if (slot.Cell != Cell.Ready && slot.Cell != Cell.Damaged) return;
        if (!slot.Delete.Press(Time.unscaledTime, true)) return;
        // A failed delete leaves the cell as it was.
        if (DrawingFiles.Delete(index)) SetCell(index, Cell.Empty);
    }

    // One gallery slot's controls: a thumbnail with a label and a Save/Load/Del row.
    private sealed class Slot
    {
        public Slot(Transform content, int index)
        {
            // Child paths are zero-based (Slot0 to Slot7) while labels show 1 to 8. Transform.Find
            // returns null for a missing child, so a missing one throws here.
            string path = "Gallery/Slot" + index;
            Thumb = content.Find(path + "/Thumb").GetComponent<RawImage>();
            Label = content.Find(path + "/Label").GetComponent<TMPro.TMP_Text>();
            Save = new Choice(content, path + "/Save", "Save");
            Load = new Choice(content, path + "/Load", "Load");
            Delete = new Choice(content, path + "/Delete", "Del");
        }

        public RawImage Thumb { get; }
        public TMPro.TMP_Text Label { get; }
        public Choice Save { get; }
        public Choice Load { get; }
        public Choice Delete { get; }
        public Cell Cell { get; set; }

        public void Refresh(float now)
        {
            Save.Refresh(now);
            Load.Refresh(now);
            Delete.Refresh(now);
        }

        public void Reset()
        {
            Save.Reset();
            Load.Reset();
            Delete.Reset();
        }
    }
}
