using GameNetcodeStuff;
using UnityEngine;

namespace MuchBetterEmotes;

/// <summary>
/// Builds the sign and the legs onto a player's model, each hidden until its clip asks for one.
/// </summary>
internal static class Props
{
    /// <summary>Sign backface's <c>GameObject</c> name.</summary>
    public const string Back = "Back";

    // The sign prop's place among the animator's children.
    private const int SignIndex = 6;

    // Lifts the legs to the floor their clips stand on.
    private const float LegsHeight = 0.197f;
    /// <summary>
    /// Scale applied to the legs armature alongside LegsHeight once it is moved under the animator.
    /// </summary>
    private const float LegsScale = 13.99568f;

    /// <summary>Adds the sign prop, hidden until a clip draws it.</summary>
    public static GameObject? AddSign(PlayerControllerB player, out MeshRenderer? board, out MeshRenderer? back)
    {
        board = null;
        back = null;

        GameObject? prefab = AssetsLoader.SignPrefab;
        if (prefab == null)
            return null;

        GameObject instance = Object.Instantiate(prefab, player.playerBodyAnimator.transform);
        instance.name = "Sign";
        // Placing the sign at a fixed child index keeps the animator's other children where the
        // clips expect them.
        instance.transform.SetSiblingIndex(SignIndex);
        instance.transform.SetLocalPositionAndRotation(new Vector3(
            0.029f, -0.45f, 1.3217f),
            Quaternion.Euler(65.556f, 180f, 180f));

        board = instance.GetComponent<MeshRenderer>();
        // The board and its back start hidden; clips turn them on.
        board.enabled = false;

        back = AddBack(instance, board);
        return instance;
    }

    /// <summary>Adds the legs prop, hidden until a clip shows them, and returns its renderer.</summary>
    public static Renderer? AddLegs(PlayerControllerB player)
    {
        GameObject? prefab = AssetsLoader.LegsPrefab;
        if (prefab == null)
            return null;

        Transform root = player.playerBodyAnimator.transform;
        Transform? parent = root.parent;

        // The prefab is only a carrier: its mesh and armature are moved out and the shell is
        // destroyed.
        GameObject instance = Object.Instantiate(prefab, parent);
        Transform mesh = instance.transform.Find("Mesh");
        Transform armature = instance.transform.Find("Armature");
        SkinnedMeshRenderer legs = mesh.GetComponent<SkinnedMeshRenderer>();

        mesh.name = "LEGS";
        // The mesh sits beside the animator while its armature sits under it, so the clips drive
        // the leg bones.
        mesh.SetParent(parent);
        armature.name = "FistPersonLegs";
        armature.SetParent(root);
        armature.localPosition = new Vector3(0f, LegsHeight, 0f);
        armature.localScale = new Vector3(LegsScale, LegsScale, LegsScale);
        legs.forceRenderingOff = true;

        Object.Destroy(instance);
        return legs;
    }

    // Stops the sign showing through itself from behind.
    private static MeshRenderer AddBack(GameObject sign, MeshRenderer board)
    {
        GameObject back = new(Back);
        back.layer = sign.layer;
        // Passing false keeps the back's local values as set, rather than preserving its world
        // position.
        back.transform.SetParent(sign.transform, false);
        back.transform.SetLocalPositionAndRotation(
            new Vector3(0f, 0f, 0.005f),
            Quaternion.Euler(0f, 180f, 0f));
        back.transform.localScale = Vector3.one;

        back.AddComponent<MeshFilter>().sharedMesh = sign.GetComponent<MeshFilter>().sharedMesh;

        MeshRenderer renderer = back.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = board.sharedMaterial;
        renderer.renderingLayerMask = board.renderingLayerMask;
        renderer.enabled = false;
        return renderer;
    }
}
