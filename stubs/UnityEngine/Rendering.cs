// Stand-in for UnityEngine's Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, Mesh and
// Camera (Unity can't be had here): plain holders of what is set; nothing is drawn.
namespace UnityEngine;

public class Renderer : Component
{
    private bool _instanced;

    public bool enabled { get; set; } = true;

    public bool forceRenderingOff { get; set; }

    public uint renderingLayerMask { get; set; } = 1;

    public Material sharedMaterial { get; set; }

    // As in Unity: the first read makes this renderer its own copy of the shared material.
    public Material material
    {
        get
        {
            if (!_instanced && sharedMaterial is not null)
            {
                sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                _instanced = true;
            }
            return sharedMaterial!;
        }
        set
        {
            sharedMaterial = value;
            _instanced = true;
        }
    }
}

public class MeshRenderer : Renderer
{
}

public class SkinnedMeshRenderer : Renderer
{
    public Mesh sharedMesh { get; set; }
}

public sealed class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }

    public Mesh mesh
    {
        get => sharedMesh;
        set => sharedMesh = value;
    }
}

public sealed class Mesh : Object
{
}

public sealed class Camera : Behaviour
{
}
