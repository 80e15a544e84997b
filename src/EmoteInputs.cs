using LethalCompanyInputUtils.Api;
using UnityEngine.InputSystem;

namespace MuchBetterEmotes;

/// <summary>
/// The add-on's remappable actions (InputUtils lists them in the game's key menu). Binding 0 is the
/// keyboard and mouse, binding 1 the gamepad.
/// </summary>
internal sealed class EmoteInputs : LcInputActions
{
    // The number row for ids 3..10, as the game has 1 and 2 for its own emotes; Z and Y go on
    // after it (DrawPanel keeps undo/redo on Ctrl+Z/Y for that). Too few buttons on a pad: the
    // emotes are on the wheel there.
    [InputAction("<Keyboard>/3", Name = "Middle Finger")]
    public InputAction MiddleFinger { get; set; } = null!;

    [InputAction("<Keyboard>/4", Name = "Clap")]
    public InputAction Clap { get; set; } = null!;

    [InputAction("<Keyboard>/5", Name = "Shy")]
    public InputAction Shy { get; set; } = null!;

    [InputAction("<Keyboard>/6", Name = "The Griddy")]
    public InputAction Griddy { get; set; } = null!;

    [InputAction("<Keyboard>/7", Name = "Twerk")]
    public InputAction Twerk { get; set; } = null!;

    [InputAction("<Keyboard>/8", Name = "Salute")]
    public InputAction Salute { get; set; } = null!;

    [InputAction("<Keyboard>/9", Name = "Prisyadka")]
    public InputAction Prisyadka { get; set; } = null!;

    [InputAction("<Keyboard>/0", Name = "Sign")]
    public InputAction Sign { get; set; } = null!;

    [InputAction("<Keyboard>/z", Name = "Thumbs Up")]
    public InputAction ThumbsUp { get; set; } = null!;

    [InputAction("<Keyboard>/y", Name = "Wave")]
    public InputAction Wave { get; set; } = null!;

    // No key left for it by default; the wheel shows it without one.
    [InputAction(UnboundKbm, Name = "6 7")]
    public InputAction SixSeven { get; set; } = null!;

    // Held: opens on press, picks on release.
    [InputAction("<Keyboard>/v", Name = "Emote Wheel", GamepadPath = "<Gamepad>/dpad/up")]
    public InputAction Wheel { get; set; } = null!;

    // The direction the pad picks with while the wheel is open.
    [InputAction(UnboundKbm, Name = "Emote Wheel Stick", GamepadPath = "<Gamepad>/rightStick", ActionType = InputActionType.Value)]
    public InputAction WheelStick { get; set; } = null!;

    // The movement inputs, free while the wheel holds the quick menu open ("a held stick or key",
    // EmoteWheel.ChangePage).
    [InputAction("<Keyboard>/d", Name = "Emote Wheel Next Page", GamepadPath = "<Gamepad>/leftStick/right")]
    public InputAction WheelNext { get; set; } = null!;

    [InputAction("<Keyboard>/a", Name = "Emote Wheel Previous Page", GamepadPath = "<Gamepad>/leftStick/left")]
    public InputAction WheelPrevious { get; set; } = null!;

    // Enter and Escape: the game's own actions on them are held back for the frame the panel
    // closes (InputBlockPatch). On the pad, buttons the drawing pad leaves free.
    [InputAction("<Keyboard>/enter", Name = "Show Sign", GamepadPath = "<Gamepad>/buttonWest")]
    public InputAction SignShow { get; set; } = null!;

    [InputAction("<Keyboard>/escape", Name = "Put Sign Away", GamepadPath = "<Gamepad>/buttonEast")]
    public InputAction SignAway { get; set; } = null!;

    // An empty path is no binding: the key menu offers it unbound and its display string is empty.
    private const string UnboundKbm = "";
}
