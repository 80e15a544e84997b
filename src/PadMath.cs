/*
 * Input helpers for stick and button control: a scroll sign, a stick speed curve with a radial
 * deadzone, a velocity along the stick direction, and wrapping cycles through tools and color
 * swatches.
 */
using System;

namespace MuchBetterEmotes
{
    internal static class PadMath
    {
        public static int ScrollStep(float delta)
        {
            if (delta > 0f)
            {
                return 1;
            }
            if (delta < 0f)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Tilt beyond the deadzone is rescaled to 0..1. Speed rises linearly to SlowSpeed at Zone
        /// and then quadratically to Speed at full tilt; deadzone 0.2 with tilt 0.6 gives travel
        /// 0.5.
        /// </summary>
        public static float Speed(float x, float y, float deadzone)
        {
            float tilt = (float)Math.Sqrt(x * x + y * y);
            if (tilt <= deadzone)
            {
                return 0f;
            }
            float travel = Math.Min(1f, (tilt - deadzone) / (1f - deadzone));
            if (travel < Constants.Pad.Zone)
            {
                return Constants.Pad.SlowSpeed * travel / Constants.Pad.Zone;
            }
            float ramp = (travel - Constants.Pad.Zone) / (1f - Constants.Pad.Zone);
            return Constants.Pad.SlowSpeed + (Constants.Pad.Speed - Constants.Pad.SlowSpeed) * ramp * ramp;
        }

        public static void Velocity(float x, float y, float deadzone, out float vx, out float vy)
        {
            float tilt = (float)Math.Sqrt(x * x + y * y);
            float speed = Speed(x, y, deadzone);
            if (speed <= 0f || tilt <= 0f)
            {
                vx = 0f;
                vy = 0f;
                return;
            }
            vx = x / tilt * speed;
            vy = y / tilt * speed;
        }

        /// <summary>
        /// Cycles Brush, Eraser, Fill; any other value returns Brush.
        /// </summary>
        public static PenTool NextTool(PenTool tool)
        {
            switch (tool)
            {
                case PenTool.Brush:
                    return PenTool.Eraser;
                case PenTool.Eraser:
                    return PenTool.Fill;
                default:
                    return PenTool.Brush;
            }
        }

        /// <summary>
        /// Wraps in either direction, so current 0, dir -1 and count 8 give 7. A negative current
        /// starts at the last swatch going back or the first going forward.
        /// </summary>
        public static int Swatch(int current, int dir, int count)
        {
            if (current < 0)
            {
                return dir <= 0 ? count - 1 : 0;
            }
            return ((current + dir) % count + count) % count;
        }
    }
}
