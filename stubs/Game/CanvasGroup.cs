// Stand-in for UnityEngine.CanvasGroup: the alpha that the
// game's HUD elements fade.

namespace UnityEngine;

public class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1f;
}
