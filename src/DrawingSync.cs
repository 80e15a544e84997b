/*
 * Declares the DrawKind and RigPart enums; member order fixes their integer values.
 */
namespace MuchBetterEmotes
{
    internal enum DrawKind { Stroke, Undo, Clear }

    internal enum RigPart { RightArm, LeftArm, FpRightArm, FpLeftArm, LookHead, LookHead2 }
}
