/*
 * Fixed tuning values grouped into nested static classes by subsystem; being const or static
 * readonly, they need no setup and hold no state. The Wheel group supplies WheelMath's ring radii
 * and sector count, and each const is copied into its use sites at compile time.
 */
namespace MuchBetterEmotes
{
    internal static class Constants
    {
        internal static class Sync
        {
            public const int ChunkSize = 255;
            public const float FlushInterval = 0.15f;
            public const int BucketSize = 128;
            public const float BucketRate = 20f;
            public const int EditBucketSize = 12;
            public const float EditBucketRate = 12f;
        }

        internal static class Assets
        {
            public const string Bundle = "muchbetteremotes";
            public const string Sign = "Sign";
            public const string Legs = "plegs";
            public const string SignBase = "SignBase";
            public const string Glyphs = "SignGlyphs";
            public const string Wheel = "MoreEmotesMenu";
            public const string Panel = "SignPanel";
            public static readonly string[] Claps = { "SingleClapEmote1", "SingleClapEmote2" };
        }

        internal static class Draw
        {
            public const int Width = 512; // canvas pixels
            /// <summary>
            /// Width and Height give 512 x 340 = 174,080 canvas pixels, and Panel.ThumbWidth and
            /// ThumbHeight keep the same ratio.
            /// </summary>
            public const int Height = 340;
            public const int MaxPoints = 8192;
            public const float SampleInterval = 1f / 30f;
            public const int MinSize = 2;
            public const int MaxSize = 32;
            public const int MaxText = 32;
            public const int MaxScale = 4;
            public const int Slots = 8;
        }

        internal static class Brush
        {
            public const int Size = 8;
            public const int EraseSize = 16;
            public const int FillSize = 1;
            public const int TextSize = 128;
            public const int WallLuma = 128;
            public const float MinMove = 3f;
            public const float ReleaseMove = 1f;
        }

        internal static class Panel
        {
            public const float Confirm = 2f;
            public const int ThumbWidth = 128;
            /// <summary>
            /// 128 * 340 / 512 = 85 exactly, so the thumbnail keeps the canvas proportions without
            /// rounding.
            /// </summary>
            public const int ThumbHeight = 85; // 512:340
            /// <summary>
            /// All three presets fall inside Draw.MinSize..MaxSize (2..32), as do Brush.Size 8 and
            /// EraseSize 16.
            /// </summary>
            public static readonly int[] Presets = { 4, 8, 16 };
            public static readonly int[] TextPresets = { 1, 2, 4 };
            /// <summary>
            /// Eight entries, each packing four 8-bit channels into one uint in the order the
            /// trailing note gives.
            /// </summary>
            public static readonly uint[] Palette =
            {
                0xFF000000u, 0xFFFFFFFFu, 0xFF2828DCu, 0xFF1E8CF0u,
                0xFF28D7F5u, 0xFF46AA3Cu, 0xFFDC6428u, 0xFFBE3C8Cu
            }; // argb
        }

        internal static class Pad
        {
            /// <summary>
            /// SlowSpeed is a tenth of Speed (1400 / 10 = 140).
            /// </summary>
            public const float Speed = 1400f;
            public const float SlowSpeed = 140f;
            public const float Zone = 0.4f;
        }

        internal static class Replay
        {
            /// <summary>
            /// LocalBudget is four times Budget (4 x 280,000 = 1,120,000), and LocalTime is four
            /// times StepTime (4 x 0.0012 = 0.0048).
            /// </summary>
            public const int Budget = 280000;
            public const int LocalBudget = 1120000;
            public const float StepTime = 0.0012f;
            public const float LocalTime = 0.0048f;
            public const int ClockEvery = 32;
        }

        internal static class Rig
        {
            /// <summary>
            /// Declared ushort, so the value must stay within 0..65535.
            /// </summary>
            public const ushort SortingOrder = 600;
            public const float Floor = 0.001f;
            public const float FadeShare = 0.3f;
            public const float StopFade = 0.1f;
            public const float DecayRate = 10f;
        }

        internal static class Glyph
        {
            public const int Width = 8;
            public const int Height = 16;
            /// <summary>
            /// Columns x Rows = 96 cells, one more than the 95 codes from First through Last
            /// inclusive (0x7E - 0x20 + 1).
            /// </summary>
            public const int Columns = 16;
            public const int Rows = 6;
            public const int First = 0x20;
            public const int Last = 0x7E; // printable ascii
        }

        internal static class Wheel
        {
            /// <summary>
            /// WheelMath.Zone multiplies both radii by the canvas scale factor; the band between
            /// them is the ring where a slot can be picked.
            /// </summary>
            public const float Inner = 74.39f; // reference pixels
            public const float Outer = 167.32f;
            /// <summary>
            /// 8 blocks of 360 / 8 = 45 degrees each, matching WheelMath.Step.
            /// </summary>
            public const int Blocks = 8;
        }

        internal static class Emotes
        {
            public const float Cooldown = 0.5f;
            public const float GriddySpeed = 0.5f;
            public const float PrisyadkaSpeed = 0.34f;
            public const float StrafeLimit = 0.3f;
            public const int BucketSize = 16;
            public const float BucketRate = 4f;
        }
    }
}
