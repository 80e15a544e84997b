/*
 * Reads, writes and deletes saved drawings as JSON under the game's persistent data folder, either
 * at one fixed path or in one file per slot. Reading checks the size and the nesting before
 * parsing, then hands the data to DrawingData.Load, which fills the log and pen only when every
 * stroke passes. Each failure is logged and returned as a Status or false instead of being thrown.
 */
using System;
using System.IO;
using UnityEngine;

namespace MuchBetterEmotes
{
    internal static class DrawingFiles
    {
        /// <summary>
        /// 1 MiB; a larger file is refused before its text is read.
        /// </summary>
        private const long SaveLimit = 1024 * 1024;
        private const string Folder = "MuchBetterEmotes";

        public enum Status { Empty, Ok, Newer, Damaged }

        public static string LastPath
            => Path.Combine(Application.persistentDataPath, Folder, "drawing.json");

        public static Status Read(int slot, DrawLog target, Pen pen) => Read(GetPath(slot), target, pen);

        public static Status Read(string path, DrawLog target, Pen pen)
        {
            try
            {
                // A missing file is Empty rather than Damaged, so a first run warns of nothing.
                if (!File.Exists(path)) return Status.Empty;
                if (new FileInfo(path).Length > SaveLimit)
                {
                    Warn("read", path, "The file is over 1 MiB.");
                    return Status.Damaged;
                }
                string json = File.ReadAllText(path);
                if (DrawingData.IsTooDeep(json))
                {
                    Warn("read", path, "The file is nested too deep.");
                    return Status.Damaged;
                }
                var data = JsonUtility.FromJson<DrawingData>(json);
                if (data == null) { Warn("read", path, "The file is empty."); return Status.Damaged; }
                switch (data.Load(target, pen))
                {
                    case DrawingData.Result.Newer:
                        Warn("read", path, "The file is from a newer version, so it is left alone.");
                        return Status.Newer;
                    case DrawingData.Result.Bad:
                        Warn("read", path, "The file holds an invalid stroke.");
                        return Status.Damaged;
                    default: return Status.Ok;
                }
            }
            catch (Exception exception)
            {
                Warn("read", path, exception.Message);
                return Status.Damaged;
            }
        }

        public static bool Write(int slot, DrawLog log, Pen pen) => Write(GetPath(slot), log, pen);

        public static bool Write(string path, DrawLog log, Pen pen)
        {
            try
            {
                string json = JsonUtility.ToJson(DrawingData.From(log, pen));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string next = path + ".tmp";
                File.WriteAllText(next, json);
                // The full text goes to a side file first and only then takes the place of the old
                // one, so a failed write leaves the previous drawing intact.
                if (File.Exists(path)) File.Replace(next, path, null);
                else File.Move(next, path);
                return true;
            }
            catch (Exception exception)
            {
                // The caller only sees false.
                Plugin.Log.LogError($"Could not write the drawing at {path}. {exception.Message}");
                return false;
            }
        }

        public static bool Delete(int slot) => Delete(GetPath(slot));

        public static bool Delete(string path)
        {
            try
            {
                // A missing file counts as deleted.
                if (File.Exists(path)) File.Delete(path);
                return true;
            }
            catch (Exception exception)
            {
                Warn("delete", path, exception.Message);
                return false;
            }
        }

        private static string GetPath(int slot)
            => Path.Combine(Application.persistentDataPath, Folder, "drawings", $"slot{slot}.json");

        private static void Warn(string action, string path, string reason)
            => Plugin.Log.LogWarning($"Could not {action} the drawing at {path}. {reason}");
    }
}
