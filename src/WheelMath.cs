/*
 * Pure functions that map a pointer offset from the wheel centre to a zone, a 45-degree sector and
 * an emote id, and a final choice to an action. EmoteWheel calls them while hovering, on release,
 * and when building each opening's id list.
 */
using System;
using System.Collections.Generic;

namespace MuchBetterEmotes
{
    internal enum WheelZone
    {
        Center,
        Ring,
        Outside
    }

    internal enum WheelAction
    {
        None,
        Stop,
        Vanilla,
        Start
    }

    internal static class WheelMath
    {
        public const float Step = 45f;
        const float Inner = Constants.Wheel.Inner;
        const float Outer = Constants.Wheel.Outer;
        const int Blocks = Constants.Wheel.Blocks;

        /// <summary>
        /// Compares squared distance against squared radii to avoid a square root; a point exactly
        /// on the inner radius counts as Ring.
        /// </summary>
        public static WheelZone Zone(float dx, float dy, float scale)
        {
            float d = dx * dx + dy * dy;
            float inner = Inner * scale;
            float outer = Outer * scale;
            if (d < inner * inner) return WheelZone.Center;
            return d < outer * outer ? WheelZone.Ring : WheelZone.Outside;
        }

        public static bool Stops(WheelZone zone, bool onStick, bool stopOutside, int id)
        {
            return stopOutside && !onStick && (zone != WheelZone.Ring || id == 0);
        }

        public static bool HasSlot(WheelZone zone, bool stopOutside)
        {
            return zone == WheelZone.Ring || (zone == WheelZone.Outside && !stopOutside);
        }

        public static float Angle(float dx, float dy)
        {
            // Atan2 gives (-180, 180]; shifting non-positive values by 360 yields (0, 360], so
            // straight right is 360 and straight up is 90.
            float a = (float)(Math.Atan2(dy, dx) * 180d / Math.PI);
            return a <= 0 ? a + 360f : a;
        }

        public static int Block(float dx, float dy)
        {
            // Sectors are 45 degrees wide with edges on multiples of 45: 0 to 45 gives block -1,
            // 45 to 90 gives 0, and 315 to 360 gives 6. Ties round to even, so 90 gives (90 -
            // 67.5) / 45 = 0.5, which rounds to 0.
            return (int)Math.Round((Angle(dx, dy) - 67.5f) / Step, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Block -1 maps to slot 8 * page, so a page's sectors cover layout slots 8 * page through
        /// 8 * page + 7.
        /// </summary>
        public static int Slot(int block, int page) { return block + 1 + Blocks * page; }

        public static int PageCount(int count) { return Math.Max(1, (count + Blocks - 1) / Blocks); }

        public static int ClampPage(int page, int pages) { return Math.Min(page, pages - 1); }

        public static int[] Layout(Func<int, bool> enabled)
        {
            // Ids 1 and 2 are always present; with every id enabled the layout holds 13 ids, so
            // PageCount gives 2.
            var list = new List<int> { 1, 2 };
            for (int id = 3; id <= 13; id++)
                if (enabled(id)) list.Add(id);
            return list.ToArray();
        }

        // Block + page -> emote id, 0 when empty
        public static int Pick(int[] layout, int block, int page)
        {
            int slot = Slot(block, page);
            return slot < 0 || slot >= layout.Length ? 0 : layout[slot];
        }

        public static WheelAction GetAction(bool stop, int id, bool performing)
        {
            if (stop) return performing ? WheelAction.Stop : WheelAction.None;
            if (id >= 1 && id <= 2)
                return WheelAction.Vanilla;
            return id >= 3 && id <= 13
                ? WheelAction.Start
                : WheelAction.None;
        }
    }
}
