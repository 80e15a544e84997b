/*
 * Shrinks a row-major packed pixel buffer into a smaller row-major target, with the channels
 * packed low byte first.
 */
using UnityEngine;

namespace MuchBetterEmotes {
    // Box-filter downsample: each thumbnail pixel is the rounded average of
    // the source pixels it covers, per 8-bit channel.
    internal static class ThumbMath {
        public static void Downsample(uint[] source, int width, int height, uint[] target,
            int thumbWidth, int thumbHeight) {
            for (int ty = 0; ty < thumbHeight; ty++) {
                int sy0 = ty * height / thumbHeight;
                // Max keeps at least one source row when the thumbnail is taller than the source;
                // for height 100 and thumbHeight 30, row 0 covers source rows 0 to 2 and row 1
                // covers rows 3 to 5.
                int sy1 = Mathf.Max((ty + 1) * height / thumbHeight, sy0 + 1);
                for (int tx = 0; tx < thumbWidth; tx++) {
                    int sx0 = tx * width / thumbWidth;
                    int sx1 = Mathf.Max((tx + 1) * width / thumbWidth, sx0 + 1);
                    uint r = 0, g = 0, b = 0, a = 0;
                    for (int sy = sy0; sy < sy1; sy++) {
                        for (int sx = sx0; sx < sx1; sx++) {
                            uint s = source[sy * width + sx];
                            r += s & 0xff;
                            g += (s >> 8) & 0xff;
                            b += (s >> 16) & 0xff;
                            a += (s >> 24) & 0xff;
                        }
                    }
                    uint count = (uint)((sy1 - sy0) * (sx1 - sx0));
                    // Adding half before dividing rounds to nearest: a sum of 10 over 4 pixels
                    // gives (10 + 2) / 4 = 3.
                    uint half = count / 2;
                    target[ty * thumbWidth + tx] = (r + half) / count
                        | ((g + half) / count) << 8
                        | ((b + half) / count) << 16
                        | ((a + half) / count) << 24;
                }
            }
        }
    }
}
