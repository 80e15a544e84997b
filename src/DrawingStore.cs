using GameNetcodeStuff;
using UnityEngine;

namespace MuchBetterEmotes
{
    // Carries the local drawing from one round to the next in a single file.
    internal static class DrawingStore
    {
        /// <summary>
        /// Round seen last; a new StartOfRound instance means a new round and one more load.
        /// </summary>
        private static StartOfRound _lobby;
        /// <summary>
        /// Once a newer file is found, nothing is written for the rest of the session, so that file
        /// is kept.
        /// </summary>
        private static bool _stopped;
        private static bool _hashed;
        private static int _hash;

        public static void Initialize()
        {
            DrawPanel.Closed += OnClosed;
        }

        // Only on the panel opening, which is where the drawing is wanted, and
        // only once each round.
        public static void OnStarted(PlayerControllerB player, int emote)
        {
            // Emote 10 is the one that opens the panel.
            if (emote != 10 || !ConfigManager.RememberDrawing.Value
                || !EmoteControl.IsLocal(player)) return;
            StartOfRound lobby = StartOfRound.Instance;
            if (_lobby == lobby) return;
            _lobby = lobby;
            _hashed = false;
            Load(EmoteControl.GetLocalIndex());
        }

        private static void Load(int index)
        {
            DrawLog log = SignCanvases.Book.Get(index);
            if (log.StrokeCount > 0) return; // the book already holds ink
            var status = DrawingFiles.Read(DrawingFiles.LastPath, log, DrawPanel.Pen);
            // Set before the status check, since Newer returns just below.
            if (status == DrawingFiles.Status.Newer) _stopped = true; // do not write over it later
            if (status != DrawingFiles.Status.Ok) return;
            SignCanvases.OnApplied(index, true, 0);
            if (log.StrokeCount > 0)
            {
                // The loaded ink matches the file, so nothing needs writing
                // until it changes.
                DrawSync.Hold = true;
                _hash = DrawingData.Hash(log, DrawPanel.Pen);
                _hashed = true;
            }
        }

        private static void OnClosed(int index)
        {
            // Saves only for a round in which the file was read, so a close in another round
            // cannot overwrite it with an unloaded book.
            if (_stopped || _lobby == null || _lobby != StartOfRound.Instance
                || !ConfigManager.RememberDrawing.Value) return;
            Save(index);
        }

        private static void Save(int index)
        {
            Pen pen = DrawPanel.Pen;
            DrawLog log = SignCanvases.Book.Get(index);
            int hash = DrawingData.Hash(log, pen);
            if (_hashed && hash == _hash) return;   // nothing changed since the last write
            if (log.StrokeCount == 0)
            {
                // An empty book deletes the file only when a hash was taken this round, so an
                // unread file is not removed; a failed delete keeps the old hash and retries next
                // close.
                if (!_hashed || !DrawingFiles.Delete(DrawingFiles.LastPath)) return;
            }
            else if (!DrawingFiles.Write(DrawingFiles.LastPath, log, pen)) return;
            _hash = hash;
            _hashed = true;
        }
    }
}
