// Stand-in for UnityEngine's Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, Mesh and
// Camera: plain holders of what is set; nothing is drawn.
namespace UnityEngine;

public class Renderer : Component
{
    public bool enabled { get; set; } = true;

    public bool forceRenderingOff { get; set; }

    public uint renderingLayerMask { get; set; } = 1;

    public Material sharedMaterial { get; set; }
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
}

public sealed class Mesh : Object
{
}

public sealed class Camera : Behaviour
{
}
