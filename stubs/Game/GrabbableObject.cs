// Stand-in for the game's items: GrabbableObject, the belt bag
// and Item, the item's properties. Only what the plug-in reads: who holds it, whether it is
// pocketed, its meshes, and its control tips.

using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class Item
{
    public string[] toolTips = System.Array.Empty<string>();
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties = new();
    public PlayerControllerB playerHeldBy;
    public bool isHeld;
    public bool isPocketed;

    /// <summary>Switches the item's renderers, as the game does when it pockets or shows an item.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnableItemMeshes(bool enable)
    {
        foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>(true))
        {
            renderer.enabled = enable;
        }
    }

    /// <summary>Switching to another slot puts the item away, out of sight.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void PocketItem()
    {
        isPocketed = true;
        EnableItemMeshes(false);
    }

    /// <summary>Taking it in hand again shows it.</summary>
    public virtual void EquipItem()
    {
        isPocketed = false;
        EnableItemMeshes(true);
    }

    public void SetControlTipsForItem()
    {
        HUDManager.Instance.ChangeControlTipMultiple(itemProperties.toolTips, true, itemProperties);
    }
}

public class BeltBagItem : GrabbableObject
{
    /// <summary>A pocketed belt bag hangs on the belt, so its meshes come back on.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void PocketItem()
    {
        base.PocketItem();
        EnableItemMeshes(true);
    }
}
