// Stand-in for UnityEngine.UI's Graphic, Image, RawImage and Text.
// They only hold what is set on them; nothing is drawn. Properties, as in Unity, so the stand-in
// AssetBundle sets them by name from a prefab.

namespace UnityEngine.UI;

public abstract class Graphic : MonoBehaviour
{
    public virtual Color color { get; set; } = Color.white;
}

public class Image : Graphic
{
    public Sprite sprite { get; set; }
}

public class RawImage : Graphic
{
    public Texture texture { get; set; }

    public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
}

public class Text : Graphic
{
    public virtual string text { get; set; } = string.Empty;
}
