// Stand-in for the game's HUDManager and HUDElement: the HUD's
// fading parts, the chat text, the control tips and the chat, menu and scan handlers. The lobby
// builds its objects on a 1920x1080 overlay canvas.

using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public class HUDElement
{
    public CanvasGroup canvasGroup;
    public float targetAlpha = 1f;

    // When the fade towards targetAlpha begins (PingHUDElement's delay).
    internal float fadeAt;
}

public class HUDManager : MonoBehaviour
{
    // HUD alpha per second while a part fades.
    private const float FadeRate = 2f;

    public static HUDManager Instance { get; private set; }

    public GameObject HUDContainer;
    public TextMeshProUGUI chatText;
    public TextMeshProUGUI[] controlTipLines = Array.Empty<TextMeshProUGUI>();

    public HUDElement Inventory = new();
    public HUDElement PlayerInfo = new();
    public HUDElement Chat = new();
    public HUDElement Tooltips = new();

    /// <summary>Set by a scan (right click) and running down; the game shows the scan while above 0.</summary>
    public float playerPingingScan;

    private HUDElement[] Elements => new[] { Inventory, PlayerInfo, Chat, Tooltips };

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        GameInput.Performed("SubmitChat", SubmitChat_performed, true);
        GameInput.Performed("EnableChat", EnableChat_performed, true);
        GameInput.Performed("OpenMenu", OpenMenu_performed, true);
        GameInput.Performed("PingScan", PingScan_performed, true);
    }

    private void OnDisable()
    {
        GameInput.Performed("SubmitChat", SubmitChat_performed, false);
        GameInput.Performed("EnableChat", EnableChat_performed, false);
        GameInput.Performed("OpenMenu", OpenMenu_performed, false);
        GameInput.Performed("PingScan", PingScan_performed, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        // The game fills in the HUD here; the stand-in's HUD is built by the lobby.
        ClearControlTips();
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        playerPingingScan = Mathf.Max(0f, playerPingingScan - dt);
        foreach (HUDElement element in Elements)
        {
            if (element.canvasGroup != null && Time.time >= element.fadeAt)
            {
                element.canvasGroup.alpha = Mathf.MoveTowards(element.canvasGroup.alpha, element.targetAlpha, FadeRate * dt);
            }
        }
    }

    /// <summary>Shows the part at startAlpha, then fades it to endAlpha after delay seconds.</summary>
    public void PingHUDElement(HUDElement element, float delay = 2f, float startAlpha = 1f, float endAlpha = 0.2f)
    {
        element.targetAlpha = endAlpha;
        element.fadeAt = Time.time + delay;
        if (element.canvasGroup != null)
        {
            element.canvasGroup.alpha = startAlpha;
        }
    }

    public void ClearControlTips()
    {
        foreach (TextMeshProUGUI line in controlTipLines)
        {
            line.text = "";
        }
    }

    public void ChangeControlTipMultiple(string[] allLines, bool holdingItem = false, Item itemProperties = null)
    {
        for (int i = 0; i < controlTipLines.Length; i++)
        {
            controlTipLines[i].text = allLines != null && i < allLines.Length ? allLines[i] : "";
        }
    }

    public void SetMouseCursorSprite(Texture2D sprite, Vector2 hotspot = default)
    {
        // The game swaps the cursor's picture; nothing is drawn here.
    }

    private static GameNetcodeStuff.PlayerControllerB Local =>
        GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;

    // Slash opens the chat: the local player types.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnableChat_performed(InputAction.CallbackContext context)
    {
        var player = Local;
        if (player == null || player.isPlayerDead || player.isTypingChat || player.inTerminalMenu
            || player.quickMenuManager.isMenuOpen)
        {
            return;
        }

        player.isTypingChat = true;
        PingHUDElement(Chat, 0f, 1f, 1f);
    }

    // Enter sends the chat line (nothing is typed in the stand-in) and closes the chat.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SubmitChat_performed(InputAction.CallbackContext context)
    {
        var player = Local;
        if (player == null || !player.isTypingChat)
        {
            return;
        }

        player.isTypingChat = false;
        PingHUDElement(Chat, 2f, 1f, 0.2f);
    }

    // Escape closes the chat while typing.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenMenu_performed(InputAction.CallbackContext context)
    {
        var player = Local;
        if (player == null || !player.isTypingChat)
        {
            return;
        }

        player.isTypingChat = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PingScan_performed(InputAction.CallbackContext context)
    {
        var player = Local;
        if (player == null || player.isPlayerDead || playerPingingScan > 0f)
        {
            return;
        }

        playerPingingScan = 0.3f;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
