// Stand-in for the game's own input actions (its InputActionAsset): the
// few actions whose handlers the plug-in patches, with one default binding each, put in
// InputSystem.actions as the game's project-wide actions. The lobby calls Create.

using System;
using UnityEngine.InputSystem;

public static class GameInput
{
    // Name, action type, binding. Look is read each frame; the others fire their handlers.
    private static readonly (string Name, InputActionType Type, string Binding)[] Actions =
    {
        ("Look", InputActionType.Value, "<Mouse>/delta"),
        ("Jump", InputActionType.Button, "<Keyboard>/space"),
        ("Crouch", InputActionType.Button, "<Keyboard>/leftCtrl"),
        ("Emote1", InputActionType.Button, "<Keyboard>/1"),
        ("Emote2", InputActionType.Button, "<Keyboard>/2"),
        ("OpenMenu", InputActionType.Button, "<Keyboard>/escape"),
        ("Interact", InputActionType.Button, "<Keyboard>/e"),
        ("ItemSecondaryUse", InputActionType.Button, "<Keyboard>/q"),
        ("ItemTertiaryUse", InputActionType.Button, "<Keyboard>/r"),
        ("ItemInteract", InputActionType.Button, "<Keyboard>/f"),
        ("ActivateItem", InputActionType.Button, "<Mouse>/leftButton"),
        ("Discard", InputActionType.Button, "<Keyboard>/g"),
        ("SwitchItem", InputActionType.Value, "<Mouse>/scroll/y"),
        ("UseUtilitySlot", InputActionType.Button, "<Keyboard>/h"),
        ("InspectItem", InputActionType.Button, "<Keyboard>/z"),
        ("SetFreeCamera", InputActionType.Button, "<Keyboard>/f1"),
        ("SpeedCheat", InputActionType.Button, "<Keyboard>/f2"),
        ("PingScan", InputActionType.Button, "<Mouse>/rightButton"),
        ("EnableChat", InputActionType.Button, "<Keyboard>/slash"),
        ("SubmitChat", InputActionType.Button, "<Keyboard>/enter"),
        ("BuildMode", InputActionType.Button, "<Keyboard>/b"),
    };

    /// <summary>Adds the game's actions to InputSystem.actions once and enables them.</summary>
    public static void Create()
    {
        if (Find("Jump") != null)
        {
            return;
        }

        InputActionAsset asset = InputSystem.actions;
        if (asset == null)
        {
            asset = UnityEngine.ScriptableObject.CreateInstance<InputActionAsset>();
            InputSystem.actions = asset;
        }

        InputActionMap map = asset.AddActionMap("Movement");
        foreach (var (name, type, binding) in Actions)
        {
            map.AddAction(name, type, binding).Enable();
        }
    }

    public static InputAction Find(string name)
    {
        InputActionAsset asset = InputSystem.actions;
        return asset != null ? asset.FindAction(name) : null;
    }

    /// <summary>Subscribes (on) or unsubscribes a handler to an action's performed.</summary>
    public static void Performed(string name, Action<InputAction.CallbackContext> handler, bool on)
    {
        InputAction action = Find(name);
        if (action == null)
        {
            return;
        }

        if (on)
        {
            action.performed += handler;
        }
        else
        {
            action.performed -= handler;
        }
    }

    public static void Canceled(string name, Action<InputAction.CallbackContext> handler, bool on)
    {
        InputAction action = Find(name);
        if (action == null)
        {
            return;
        }

        if (on)
        {
            action.canceled += handler;
        }
        else
        {
            action.canceled -= handler;
        }
    }
}
