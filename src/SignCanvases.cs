/*
 * Keeps a pool of drawing canvases that turn each player's DrawBook log into a texture on that
 * player's sign board. A player gets a canvas through Take or, when ink arrives while the sign is
 * out, through OnApplied. Return and ShowOthers give it back. A change to a log either restarts a
 * full replay or paints only the new points. Paint advances replays once per frame under per-frame
 * point budgets and time deadlines, then uploads finished canvases. _active counts assigned
 * canvases and lets Find, Return and Paint exit early when none are in use.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MuchBetterEmotes {
    // Every player whose sign is out borrows one pooled canvas with its own
    // texture and its own copy of the sign material. On release the sign
    // prefab's shared material goes back on the board and the canvas stays
    // in the pool for the next player.
    internal static class SignCanvases {
        /// <summary>
        /// Shader texture property that each canvas's own material copy points at its own texture.
        /// </summary>
        const string BaseMap = "_BaseColorMap";
        static readonly List<SignCanvas> _canvases = new List<SignCanvas>();
        /// <summary>
        /// Count of canvases whose Player is set; Assign raises it and Release lowers it, and it
        /// only becomes nonzero after a canvas is in _canvases.
        /// </summary>
        static int _active;
        // Replays of other players' canvases start from a different canvas
        // each frame, so none of them starves.
        static int _turn;
        /// <summary>
        /// Per-frame point budget for other players' canvases, both replays and live painting;
        /// local live painting is also charged against it.
        /// </summary>
        static int _budget;
        /// <summary>
        /// Separate per-frame point budget for the local player's canvas.
        /// </summary>
        static int _lane;
        /// <summary>
        /// Frame number of the last Refill; starting at -1 makes the first call always refill.
        /// </summary>
        static int _stamp = -1;
        static Material _signMat; // cache: GetComponent once.

        // Whether other players' drawings are shown. Turning it off returns
        // their canvases.
        public static bool ShowOthers {
            get { return _showOthers; }
            set {
                _showOthers = value;
                if (!value) ReturnOthers();
            }
        }

        static bool _showOthers = true;

        public static DrawBook Book { get; } = new DrawBook(Constants.Draw.MaxPoints);

        // A player's log changed: a structural change replays the whole
        // canvas, new points are painted on top unless a replay is running.
        public static void OnApplied(int player, bool structural, int firstNew) {
            // With no canvas yet, TakeLive may assign one, and Assign starts a full replay that
            // covers the new points, so nothing more is painted here.
            SignCanvas canvas = Find(player);
            if (canvas == null) {
                TakeLive(player);
                return;
            }
            if (structural) {
                canvas.Ink.StartReplay();
                return;
            }
            // A running replay reads the log itself and will reach these points, so painting them
            // now would repeat work.
            if (!canvas.Ink.Replaying)
                PaintLive(canvas, firstNew);
        }

        public static void OnLocalUndo(int player) {
            SignCanvas canvas = Find(player);
            if (canvas == null)
                return;
            DrawLog log = Book.Get(player);
            // Restore gets the first chance to undo without a replay; otherwise the canvas replays
            // at once on the local lane instead of waiting for the next Paint.
            if (canvas.Ink.Restore(log))
                return;
            // Refill first so _lane holds this frame's budget even if Paint has not run yet this
            // frame.
            Refill();
            canvas.Ink.StartReplay();
            canvas.Ink.StepReplay(log, ref _lane, Deadline(Constants.Replay.LocalTime));
        }

        public static bool TryRead(int player, int x, int y, out uint pixel) {
            pixel = 0;
            SignCanvas canvas = Find(player);
            if (canvas == null || canvas.Ink.Replaying)
                return false;
            if (x < 0 || y < 0 || x >= canvas.Ink.Width || y >= canvas.Ink.Height)
                return false;
            // Pixels is row-major: x=3, y=2 on a canvas w pixels wide is element 2w+3.
            pixel = canvas.Ink.Pixels[y * canvas.Ink.Width + x];
            return true;
        }

        // True when a fill at the point would change the canvas; false while
        // the canvas is missing or still replaying.
        public static bool CanFill(int player, float x, float y, int rgb) {
            SignCanvas canvas = Find(player);
            if (canvas == null || canvas.Ink.Replaying)
                return false;
            // Going through ToUnit first lands on the same pixel as a logged fill point, because
            // Pen.Fill stores ToUnit coordinates.
            int px = InkCanvas.ToPixel(InkCanvas.ToUnit(x, Constants.Draw.Width), Constants.Draw.Width);
            int py = InkCanvas.ToPixel(InkCanvas.ToUnit(y, Constants.Draw.Height), Constants.Draw.Height);
            return canvas.Ink.CanFill(px, py, ColorMath.ToPixel(rgb));
        }

        public static void Take(GameNetcodeStuff.PlayerControllerB player) {
            int index = EmoteControl.GetIndex(player);
            if (index < 0 || Find(index) != null || !AssetsLoader.CanDraw)
                return;
            // && binds tighter than ||: the local player always gets a canvas, others only while
            // shown and only once their log has points.
            if (EmoteControl.IsLocal(player) || _showOthers && Book.Get(index).PointCount > 0)
                Assign(index);
        }

        public static void Return(GameNetcodeStuff.PlayerControllerB player) {
            if (_active == 0)
                return;
            SignCanvas canvas = Find(EmoteControl.GetIndex(player));
            if (canvas != null)
                Release(canvas);
        }

        public static Texture2D TextureOf(int player) {
            SignCanvas canvas = Find(player);
            if (canvas == null)
                return null;
            return canvas.Texture;
        }

        // Once per frame: the local canvas replays on the larger budget, the
        // others share the smaller one, then changed canvases are uploaded.
        public static void Paint() {
            if (_active == 0)
                return;
            Refill();
            SignCanvas local = Find(EmoteControl.GetLocalIndex());
            // The local replay runs first, on its own lane and LocalTime deadline, so other
            // players' replays cannot delay it.
            if (local != null && local.Ink.Replaying)
                local.Ink.StepReplay(Book.Get(local.Player), ref _lane, Deadline(Constants.Replay.LocalTime));
            // One deadline shared by all other canvases, taken after the local step.
            long deadline = Deadline(Constants.Replay.StepTime);
            int count = _canvases.Count;
            for (int i = 0; i < count; i++) {
                // Starting at _turn and wrapping visits each canvas once; with 3 canvases and
                // _turn 1 the order is 1, 2, 0.
                SignCanvas canvas = _canvases[(_turn + i) % count];
                if (canvas.Player < 0 || canvas == local || !canvas.Ink.Replaying)
                    continue;
                // A canvas cut off here keeps Replaying and continues on a later frame.
                if (InkCanvas.Clock() >= deadline)
                    break;
                canvas.Ink.StepReplay(Book.Get(canvas.Player), ref _budget, deadline);
            }
            // count is at least one here, since _active above zero needs an assigned canvas in the
            // list.
            _turn = (_turn + 1) % count;
            for (int i = 0; i < _canvases.Count; i++) {
                SignCanvas canvas = _canvases[i];
                // Canvases mid-replay are not uploaded here, so these boards only get completed
                // images.
                if (canvas.Player >= 0 && canvas.Ink.Dirty && !canvas.Ink.Replaying)
                    Upload(canvas);
            }
        }

        public static void ClearSlot(int player) {
            // The replay started below redraws the canvas from the cleared log.
            Book.ClearSlot(player);
            SignCanvas canvas = Find(player);
            if (canvas != null)
                canvas.Ink.StartReplay();
        }

        public static void ClearAll() {
            Book.ClearAll();
            for (int i = 0; i < _canvases.Count; i++) {
                SignCanvas canvas = _canvases[i];
                if (canvas.Player >= 0)
                    canvas.Ink.StartReplay();
            }
        }

        public static void DestroyAll() {
            for (int i = 0; i < _canvases.Count; i++) {
                SignCanvas canvas = _canvases[i];
                // Detach puts the shared sign material back on each board before the canvas's own
                // material copy is destroyed.
                Detach(canvas);
                Object.Destroy(canvas.Texture);
                Object.Destroy(canvas.Material);
            }
            _canvases.Clear();
            _active = 0;
            _turn = 0;
        }

        // Budgets are topped up once per frame.
        static void Refill() {
            // Paint, PaintLive and OnLocalUndo can all call this in one frame; keying on
            // Time.frameCount tops up the budgets only once.
            int frame = Time.frameCount;
            if (frame == _stamp)
                return;
            _stamp = frame;
            _budget = Constants.Replay.Budget;
            _lane = Constants.Replay.LocalBudget;
        }

        static long Deadline(float seconds) {
            // Converts seconds to Stopwatch ticks; 0.004 s at a frequency of 10,000,000 ticks per
            // second gives a deadline 40,000 ticks from now.
            return InkCanvas.Clock() + (long)(seconds * Stopwatch.Frequency);
        }

        static void PaintLive(SignCanvas canvas, int firstNew) {
            DrawLog log = Book.Get(canvas.Player);
            Refill();
            // Other players' live points use the shared budget and StepTime deadline.
            if (canvas != Find(EmoteControl.GetLocalIndex())) {
                canvas.Ink.PaintNew(log, ref _budget, Deadline(Constants.Replay.StepTime));
                return;
            }
            // A new local stroke starts here: snapshot the canvas first.
            if (firstNew < log.PointCount && canvas.Ink.Painted == firstNew) {
                // Only when firstNew is the first point of its stroke and the canvas has painted
                // exactly up to it does the snapshot hold the image just before that stroke.
                int stroke = log.StrokeOf(firstNew);
                if (log.StrokeStart(stroke) == firstNew)
                    canvas.Ink.Snapshot(stroke, firstNew);
            }
            int before = _lane;
            canvas.Ink.PaintNew(log, ref _lane, Deadline(Constants.Replay.LocalTime));
            // Local points are charged to the shared budget too: a lane of 500 before and 380
            // after takes 120 from _budget.
            _budget -= before - _lane;
        }

        static void TakeLive(int index) {
            GameNetcodeStuff.PlayerControllerB player = EmoteControl.GetPlayer(index);
            // Unlike Take, a live change brings a canvas only while the sign emote is out and the
            // log has points, for the local player as well.
            if (player == null || !AssetsLoader.CanDraw || !IsSignOut(player) || Book.Get(index).PointCount == 0)
                return;
            if (EmoteControl.IsLocal(player) || _showOthers)
                Assign(index);
        }

        static void Assign(int index) {
            // Free pool canvases are reused first; if Create lacks the base pixels or sign
            // material, the player gets no canvas and _active is unchanged.
            SignCanvas canvas = FindFree();
            if (canvas == null) {
                canvas = Create();
                if (canvas == null)
                    return;
                _canvases.Add(canvas);
            }
            canvas.Player = index;
            canvas.Ink.StartReplay();
            if (EmoteControl.IsLocal(EmoteControl.GetPlayer(index))) {
                // Paint skips uploading during a replay, so the local board gets the current
                // pixels now instead of after the replay.
                canvas.Texture.SetPixelData(canvas.Ink.Pixels, 0, 0);
                canvas.Texture.Apply(false);
            }
            _active++;
        }

        static void Release(SignCanvas canvas) {
            Detach(canvas);
            // The canvas stays in _canvases with Player -1, so FindFree can hand it out again.
            canvas.Player = -1;
            _active--;
        }

        static void ReturnOthers() {
            for (int i = 0; i < _canvases.Count; i++) {
                SignCanvas canvas = _canvases[i];
                // Only other players' canvases go back; the local one is kept.
                if (canvas.Player >= 0 && !EmoteControl.IsLocal(EmoteControl.GetPlayer(canvas.Player)))
                    Release(canvas);
            }
        }

        static void Upload(SignCanvas canvas) {
            canvas.Texture.SetPixelData(canvas.Ink.Pixels, 0, 0);
            canvas.Texture.Apply(false);
            canvas.Ink.Dirty = false;
            // The board is attached at the first upload, so it keeps the shared material until
            // this canvas's texture holds pixels.
            if (canvas.Board == null)
                Attach(canvas);
        }

        static void Attach(SignCanvas canvas) {
            GameNetcodeStuff.PlayerControllerB player = EmoteControl.GetPlayer(canvas.Player);
            EmoteRig rig = EmoteRig.Of(player);
            MeshRenderer board = rig != null ? rig.Board : null;
            // With no rig or board, Board stays null and the next Upload tries again.
            if (board == null)
                return;
            board.sharedMaterial = canvas.Material;
            canvas.Board = board;
        }

        static void Detach(SignCanvas canvas) {
            MeshRenderer board = canvas.Board;
            // Board is cleared before the early return so a released canvas never keeps an old
            // renderer.
            canvas.Board = null;
            if (board == null)
                return;
            Material signMat = GetSignMat();
            if (signMat != null)
                board.sharedMaterial = signMat;
        }

        static SignCanvas Create() {
            uint[] basePixels = AssetsLoader.BasePixels;
            Material signMat = GetSignMat();
            if (basePixels == null || signMat == null)
                return null;
            var ink = new InkCanvas(Constants.Draw.Width, Constants.Draw.Height, basePixels) { Font = AssetsLoader.Glyphs };
            // RGBA32 without mipmaps: each uint in Pixels fills one texel, and Apply(false) skips
            // mip generation.
            var texture = new Texture2D(Constants.Draw.Width, Constants.Draw.Height, TextureFormat.RGBA32, false, false);
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixelData(ink.Pixels, 0, 0);
            texture.Apply(false);
            // A material copy per canvas keeps this texture off other boards that use the prefab
            // material.
            var material = new Material(signMat);
            material.SetTexture(BaseMap, texture);
            return new SignCanvas(ink, texture, material);
        }

        static SignCanvas Find(int player) {
            if (player < 0 || _active == 0)
                return null;
            for (int i = 0; i < _canvases.Count; i++) {
                if (_canvases[i].Player == player)
                    return _canvases[i];
            }
            return null;
        }

        static SignCanvas FindFree() {
            for (int i = 0; i < _canvases.Count; i++) {
                if (_canvases[i].Player < 0)
                    return _canvases[i];
            }
            return null;
        }

        static bool IsSignOut(GameNetcodeStuff.PlayerControllerB player) {
            EmoteRig rig = EmoteRig.Of(player);
            // Matches the sign emotes that SignProp.OnStarted shows the board for.
            return rig != null && (rig.Current == 10 || rig.Current == 1010);
        }

        static Material GetSignMat() {
            // A null lookup is not cached, so a missing prefab or renderer is looked up again on
            // the next call.
            if (_signMat == null) {
                GameObject prefab = AssetsLoader.SignPrefab;
                MeshRenderer renderer = prefab != null ? prefab.GetComponent<MeshRenderer>() : null;
                _signMat = renderer != null ? renderer.sharedMaterial : null;
            }
            return _signMat;
        }

        sealed class SignCanvas {
            public SignCanvas(InkCanvas ink, Texture2D texture, Material material) {
                Ink = ink;
                Texture = texture;
                Material = material;
            }

            /// <summary>
            /// -1 marks a canvas as free in the pool.
            /// </summary>
            public int Player { get; set; } = -1;
            public InkCanvas Ink { get; }
            public Texture2D Texture { get; }
            public Material Material { get; }
            public MeshRenderer Board { get; set; }
        }
    }
}
