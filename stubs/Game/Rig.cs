// Stand-in for Unity's Animation Rigging Rig: a set of constraints
// whose weight the game and the plug-in turn up and down.

namespace UnityEngine.Animations.Rigging;

public class Rig : MonoBehaviour
{
    public float weight = 1f;
}
