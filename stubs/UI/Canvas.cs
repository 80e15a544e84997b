// Stand-in for UnityEngine.Canvas and UnityEngine.RenderMode.
// Nothing is drawn: a canvas only tells RectTransformUtility where the screen is. The root canvas
// covers the whole screen (Screen.width x Screen.height), scaled by scaleFactor.

namespace UnityEngine;

public enum RenderMode
{
    ScreenSpaceOverlay,
}

public sealed class Canvas : Behaviour
{
    public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

    public Camera worldCamera { get; set; }

    public float scaleFactor { get; set; } = 1f;

    /// <summary>As in Unity: the canvas closest to the root among this one and its parents.</summary>
    public Canvas rootCanvas
    {
        get
        {
            Canvas root = this;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                Canvas canvas = parent.GetComponent<Canvas>();
                if (canvas != null) root = canvas;
            }
            return root;
        }
    }
}
