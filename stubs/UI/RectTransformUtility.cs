// Stand-in for UnityEngine.RectTransformUtility. Plain 2D math:
// a point goes up through each transform's localPosition and localScale (rotation is ignored) to the
// root canvas, whose rect covers the screen (Screen.width x Screen.height pixels, origin bottom
// left) scaled by its scaleFactor. The camera is ignored: every canvas maps as an overlay one.

namespace UnityEngine;

public static class RectTransformUtility
{
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = Vector2.zero;
        if (rect == null || !ToScreen(rect, out Vector2 offset, out Vector2 scale)) return false;
        localPoint = new Vector2((screenPoint.x - offset.x) / scale.x, (screenPoint.y - offset.y) / scale.y);
        return true;
    }

    public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
    {
        return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
    }

    /// <summary>
    /// The map from the transform's local space to the screen: screen = offset + scale * local.
    /// False when a scale is zero on an axis, so there is no way back.
    /// </summary>
    internal static bool ToScreen(Transform transform, out Vector2 offset, out Vector2 scale)
    {
        offset = Vector2.zero;
        scale = Vector2.one;

        // The root canvas is the topmost transform with a Canvas.
        Transform root = null;
        for (Transform node = transform; node != null; node = node.parent)
            if (node.GetComponent<Canvas>() != null) root = node;

        for (Transform node = transform; node != null && node != root; node = node.parent)
        {
            Vector3 position = node.localPosition;
            Vector3 size = node.localScale;
            offset = new Vector2(position.x + size.x * offset.x, position.y + size.y * offset.y);
            scale = new Vector2(size.x * scale.x, size.y * scale.y);
        }

        if (root != null)
        {
            // Unity drives a root canvas to the screen: its rect's corner sits on the screen's corner.
            float factor = root.GetComponent<Canvas>().scaleFactor;
            Rect area = root is RectTransform rootRect ? rootRect.rect : default;
            Vector2 min = area.width > 0f && area.height > 0f
                ? area.min
                : new Vector2(-Screen.width / (2f * factor), -Screen.height / (2f * factor));
            offset = new Vector2((offset.x - min.x) * factor, (offset.y - min.y) * factor);
            scale = new Vector2(scale.x * factor, scale.y * factor);
        }

        return scale.x != 0f && scale.y != 0f;
    }
}
