// Stand-in for UnityEngine.CanvasGroup (Unity's UI module can't be had here): the alpha that the
// game's HUD elements fade.

namespace UnityEngine;

public class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1f;
}
