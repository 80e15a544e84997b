// Stand-in for the game's PlayerControllerB.
// Plain rules, the game's own where the plug-in relies on them: PerformEmote starts an emote when
// CheckConditionsForEmote allows it; the owner's Update stops an emote the conditions no longer
// allow, walks at movementSpeed from moveInputVector and turns with the look input; every player's
// emote layer weight moves towards 0.3 while emoting and towards 0 otherwise. The input handlers
// are hooked to the game's actions (GameInput) and each does one visible thing.

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameNetcodeStuff;

public class PlayerControllerB : NetworkBehaviour
{
    // The emote layer's weight while an emote plays, and how fast it gets there (per second).
    private const float EmoteWeight = 0.3f;
    private const float EmoteWeightRate = 1.2f;
    // Seconds between two footsteps of the walk animation; seconds a jump lasts.
    private const float StepInterval = 0.4f;
    private const float JumpTime = 0.5f;

    public ulong playerClientId;
    public string playerUsername = "Player";
    public bool isPlayerControlled;
    public bool isPlayerDead;

    public bool performingEmote;
    public float timeSinceStartingEmote;
    public float emoteLayerWeight;

    public Vector2 moveInputVector;
    public float movementSpeed = 4.6f;
    public bool isWalking;
    public bool isSprinting;
    public bool isJumping;
    public bool isCrouching;
    public bool isClimbingLadder;
    public bool isGrabbingObjectAnimation;
    public bool inSpecialInteractAnimation;
    public bool inTerminalMenu;
    public bool inSpecialMenu;
    public bool isTypingChat;
    public bool disableInteract;

    public bool isHoldingObject;
    public GrabbableObject currentlyHeldObjectServer;
    public GrabbableObject[] ItemSlots = new GrabbableObject[4];

    public Animator playerBodyAnimator;
    public Transform localArmsRotationTarget;
    public Transform thisPlayerBody;
    public SkinnedMeshRenderer thisPlayerModel;
    public AudioSource movementAudio;
    public QuickMenuManager quickMenuManager;

    // The look: cameraUp is the game's pitch; bodyYaw (stand-in only) the body's turn in degrees.
    public float cameraUp;
    public float bodyYaw;
    public float lookSensitivity = 0.1f;

    /// <summary>Stand-in only: the handlers that ran, by name, for the host to show (and clear).</summary>
    public readonly List<string> handled = new();

    private float _jumpTime;
    private float _stepTime;
    private bool _hooked;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        // The game hooks its input in Awake/OnEnable; here it waits for the lobby's actions.
        Hook(true);
    }

    private void OnEnable()
    {
        Hook(true);
    }

    private void OnDisable()
    {
        Hook(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        float dt = Time.deltaTime;
        timeSinceStartingEmote += dt;

        if (IsOwner && isPlayerControlled && !isPlayerDead)
        {
            if (isJumping && (_jumpTime += dt) >= JumpTime)
            {
                isJumping = false;
            }

            isWalking = moveInputVector.sqrMagnitude > 0.01f;
            if (performingEmote && !CheckConditionsForEmote())
            {
                performingEmote = false;
                timeSinceStartingEmote = 0f;
            }

            if (!inTerminalMenu && !isTypingChat && (quickMenuManager == null || !quickMenuManager.isMenuOpen))
            {
                PlayerLookInput();
            }

            Walk(dt);
        }

        float target = performingEmote ? EmoteWeight : 0f;
        emoteLayerWeight = Mathf.MoveTowards(emoteLayerWeight, target, EmoteWeightRate * dt);

        // The walk animation's footstep events, for every player seen walking.
        if (isWalking && !isPlayerDead && (_stepTime += dt) >= StepInterval)
        {
            _stepTime = 0f;
            var events = playerBodyAnimator != null ? playerBodyAnimator.GetComponent<PlayerAnimationEvents>() : null;
            if (events != null)
            {
                events.PlayFootstepServer();
                events.PlayFootstepLocal();
            }
        }
    }

    private void Walk(float dt)
    {
        if (!isWalking)
        {
            return;
        }

        // Forward is +z at yaw 0, turning clockwise seen from above, as Unity's.
        float yaw = bodyYaw * Mathf.Deg2Rad;
        float x = moveInputVector.x;
        float y = moveInputVector.y;
        var step = new Vector3(
            Mathf.Sin(yaw) * y + Mathf.Cos(yaw) * x,
            0f,
            Mathf.Cos(yaw) * y - Mathf.Sin(yaw) * x);
        transform.position += step * (movementSpeed * dt);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckConditionsForEmote()
    {
        return !inSpecialInteractAnimation
            && !isPlayerDead
            && !isJumping
            && !isWalking
            && !isCrouching
            && !isClimbingLadder
            && !isGrabbingObjectAnimation
            && !inTerminalMenu
            && !isTypingChat;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PerformEmote(InputAction.CallbackContext context, int emoteID)
    {
        if (!IsOwner || !isPlayerControlled || !CheckConditionsForEmote())
        {
            return;
        }

        timeSinceStartingEmote = 0f;
        performingEmote = true;
    }

    /// <summary>The game's KillPlayer: the player is dead.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true)
    {
        if (isPlayerDead)
        {
            return;
        }

        isPlayerDead = true;
        isWalking = false;
    }

    // The game reads the Look action each frame; the panel's patch skips this while drawing.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerLookInput()
    {
        InputAction look = GameInput.Find("Look");
        if (look == null)
        {
            return;
        }

        Vector2 delta = look.ReadValue<Vector2>() * lookSensitivity;
        if (delta == Vector2.zero)
        {
            return;
        }

        bodyYaw = Mathf.Repeat(bodyYaw + delta.x, 360f);
        cameraUp = Mathf.Clamp(cameraUp - delta.y, -80f, 60f);
        if (thisPlayerBody != null)
        {
            thisPlayerBody.localRotation = Quaternion.Euler(0f, bodyYaw, 0f);
        }
    }

    // The game's handlers act for the local player only.
    private bool Local => IsOwner && isPlayerControlled && !isPlayerDead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump_performed(InputAction.CallbackContext context)
    {
        if (!Local || isJumping || isTypingChat || inTerminalMenu)
        {
            return;
        }

        Did("Jump");
        isJumping = true;
        _jumpTime = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Crouch_performed(InputAction.CallbackContext context)
    {
        if (!Local || isTypingChat || inTerminalMenu)
        {
            return;
        }

        Did("Crouch");
        isCrouching = !isCrouching;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Emote1_performed(InputAction.CallbackContext context)
    {
        Act("Emote1");
        PerformEmote(context, 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Emote2_performed(InputAction.CallbackContext context)
    {
        Act("Emote2");
        PerformEmote(context, 2);
    }

    // Escape opens the quick menu, or closes it when open.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenMenu_performed(InputAction.CallbackContext context)
    {
        if (!Local || isTypingChat || inTerminalMenu || quickMenuManager == null)
        {
            return;
        }

        Did("OpenMenu");
        if (quickMenuManager.isMenuOpen)
        {
            quickMenuManager.CloseQuickMenu();
        }
        else
        {
            quickMenuManager.OpenQuickMenu();
        }
    }

    // Dropping puts the held item down.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Discard_performed(InputAction.CallbackContext context)
    {
        if (!Local || currentlyHeldObjectServer == null)
        {
            return;
        }

        Did("Discard");
        GrabbableObject item = currentlyHeldObjectServer;
        item.isHeld = false;
        item.playerHeldBy = null;
        int slot = System.Array.IndexOf(ItemSlots, item);
        if (slot >= 0)
        {
            ItemSlots[slot] = null;
        }

        currentlyHeldObjectServer = null;
        isHoldingObject = false;
    }

    // The rest only say that they ran; what they would do in the game is beyond the plug-in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Interact_performed(InputAction.CallbackContext context) => Act("Interact");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ItemSecondaryUse_performed(InputAction.CallbackContext context) => Act("ItemSecondaryUse");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ItemTertiaryUse_performed(InputAction.CallbackContext context) => Act("ItemTertiaryUse");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QEItemInteract_performed(InputAction.CallbackContext context) => Act("QEItemInteract");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActivateItem_performed(InputAction.CallbackContext context) => Act("ActivateItem");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActivateItem_canceled(InputAction.CallbackContext context) => Act("ActivateItemCanceled");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ScrollMouse_performed(InputAction.CallbackContext context) => Act("ScrollMouse");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseUtilitySlot_performed(InputAction.CallbackContext context) => Act("UseUtilitySlot");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InspectItem_performed(InputAction.CallbackContext context) => Act("InspectItem");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetFreeCamera_performed(InputAction.CallbackContext context) => Act("SetFreeCamera");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpeedCheat_performed(InputAction.CallbackContext context) => Act("SpeedCheat");

    private void Act(string name)
    {
        if (Local)
        {
            Did(name);
        }
    }

    private void Did(string name)
    {
        handled.Add(name);
    }

    // Subscribes the handlers to the game's actions once they exist (or unsubscribes them).
    private void Hook(bool on)
    {
        if (on == _hooked || (on && GameInput.Find("Jump") == null))
        {
            return;
        }

        _hooked = on;
        GameInput.Performed("Jump", Jump_performed, on);
        GameInput.Performed("Crouch", Crouch_performed, on);
        GameInput.Performed("Emote1", Emote1_performed, on);
        GameInput.Performed("Emote2", Emote2_performed, on);
        GameInput.Performed("OpenMenu", OpenMenu_performed, on);
        GameInput.Performed("Discard", Discard_performed, on);
        GameInput.Performed("Interact", Interact_performed, on);
        GameInput.Performed("ItemSecondaryUse", ItemSecondaryUse_performed, on);
        GameInput.Performed("ItemTertiaryUse", ItemTertiaryUse_performed, on);
        GameInput.Performed("ItemInteract", QEItemInteract_performed, on);
        GameInput.Performed("ActivateItem", ActivateItem_performed, on);
        GameInput.Canceled("ActivateItem", ActivateItem_canceled, on);
        GameInput.Performed("SwitchItem", ScrollMouse_performed, on);
        GameInput.Performed("UseUtilitySlot", UseUtilitySlot_performed, on);
        GameInput.Performed("InspectItem", InspectItem_performed, on);
        GameInput.Performed("SetFreeCamera", SetFreeCamera_performed, on);
        GameInput.Performed("SpeedCheat", SpeedCheat_performed, on);
    }
}
