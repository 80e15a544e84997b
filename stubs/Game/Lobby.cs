// Host side of the game stand-in (no game counterpart): builds a lobby the way the game's scene
// holds it, for the example and the tests. Four players, player i owned by client i; this machine
// is the host (client 0, also the server) or a client (client 1). Create runs one frame, so every
// Start runs in the frame loop, in creation order, and reaches the plug-in's postfixes.
//
//   Lobby.Create(bool host)   the network manager, the game's actions, the round with 4 players, the
//                             quick menu, build mode and the HUD (1920x1080 overlay canvas, event
//                             system, chat font); returns the StartOfRound
//   Lobby.Join(int i)         client i joins (again): the game's OnPlayerConnectedClientRpc
//   Lobby.Leave(int i)        client i leaves: the game's OnPlayerDC
//   Lobby.Kill(int i)         KillPlayer on player i
//   Lobby.Step(int i)         one footstep event of player i's walk animation
//   Lobby.Give(int i, bool beltBag)   a new item (one mesh) in player i's hand
//   Lobby.Pocket(int i)       pockets the held item, or takes a pocketed one back in hand
//   Lobby.Disconnect()        the game's GameNetworkManager.Disconnect; Create again for a new round
//   Lobby.Player(int i)       player i

using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.EventSystems;

public static class Lobby
{
    public const int PlayerCount = 4;

    // The scene's roots, destroyed when the game goes back to the menu.
    private static readonly List<GameObject> Scene = new();

    public static StartOfRound Create(bool host)
    {
        Unload();
        ulong local = host ? 0UL : 1UL;

        // The network manager and the game's network manager outlive a round, as in the game.
        NetworkManager network = NetworkManager.Singleton;
        if (network == null)
        {
            var root = new GameObject("NetworkManager");
            network = root.AddComponent<NetworkManager>();
            root.AddComponent<GameNetworkManager>();
            Object.DontDestroyOnLoad(root);
        }

        NetworkManager.Singleton = network;
        network.IsServer = host;
        network.IsHost = host;
        network.IsConnectedClient = true;
        network.LocalClientId = local;
        network.ConnectedClientsIds = Enumerable.Range(0, PlayerCount).Select(i => (ulong)i).ToList();

        GameInput.Create();

        var systems = Root("Systems");
        var round = systems.AddComponent<StartOfRound>();
        var menu = systems.AddComponent<QuickMenuManager>();
        systems.AddComponent<ShipBuildModeManager>();

        // Players come before the HUD, so their Escape handler sees the chat before the HUD closes it.
        var ship = Root("HangarShip");
        var players = new PlayerControllerB[PlayerCount];
        for (int i = 0; i < PlayerCount; i++)
        {
            players[i] = CreatePlayer(ship.transform, i, menu);
        }

        round.allPlayerScripts = players;
        round.localPlayerController = players[local];
        GameNetworkManager.Instance.localPlayerController = players[local];

        CreateHud(systems.transform);
        Frames.Run(1);
        return round;
    }

    public static PlayerControllerB Player(int i)
    {
        return StartOfRound.Instance.allPlayerScripts[i];
    }

    public static void Join(int i)
    {
        var ids = new List<ulong>(NetworkManager.Singleton.ConnectedClientsIds);
        if (!ids.Contains((ulong)i))
        {
            ids.Add((ulong)i);
            ids.Sort();
        }

        NetworkManager.Singleton.ConnectedClientsIds = ids;
        StartOfRound.Instance.OnPlayerConnectedClientRpc((ulong)i, ids.Count, ids.ToArray(), i);
    }

    public static void Leave(int i)
    {
        var ids = new List<ulong>(NetworkManager.Singleton.ConnectedClientsIds);
        ids.Remove((ulong)i);
        NetworkManager.Singleton.ConnectedClientsIds = ids;
        StartOfRound.Instance.OnPlayerDC(i, (ulong)i);
    }

    public static void Kill(int i)
    {
        Player(i).KillPlayer(Vector3.zero);
    }

    public static void Step(int i)
    {
        var events = Player(i).playerBodyAnimator.GetComponent<PlayerAnimationEvents>();
        events.PlayFootstepServer();
        events.PlayFootstepLocal();
    }

    public static GrabbableObject Give(int i, bool beltBag = false)
    {
        PlayerControllerB player = Player(i);
        if (player.currentlyHeldObjectServer != null)
        {
            player.currentlyHeldObjectServer.PocketItem();
        }

        var go = new GameObject(beltBag ? "BeltBag" : "Flashlight");
        go.transform.SetParent(player.transform, false);
        GrabbableObject item = beltBag ? go.AddComponent<BeltBagItem>() : go.AddComponent<GrabbableObject>();
        item.OwnerClientId = player.OwnerClientId;
        item.itemProperties = new Item
        {
            toolTips = new[] { "Drop : [G]", "Use : [LMB]" },
        };
        var mesh = new GameObject("Mesh");
        mesh.transform.SetParent(go.transform, false);
        mesh.AddComponent<MeshRenderer>();

        int slot = System.Array.IndexOf(player.ItemSlots, null);
        if (slot >= 0)
        {
            player.ItemSlots[slot] = item;
        }

        Hold(player, item);
        return item;
    }

    public static void Pocket(int i)
    {
        PlayerControllerB player = Player(i);
        GrabbableObject held = player.currentlyHeldObjectServer;
        if (held != null)
        {
            held.PocketItem();
            player.currentlyHeldObjectServer = null;
            player.isHoldingObject = false;
            return;
        }

        GrabbableObject pocketed = player.ItemSlots.FirstOrDefault(item => item != null && item.isPocketed);
        if (pocketed != null)
        {
            pocketed.EquipItem();
            Hold(player, pocketed);
        }
    }

    public static void Disconnect()
    {
        if (GameNetworkManager.Instance != null)
        {
            GameNetworkManager.Instance.Disconnect();
        }
        else
        {
            Unload();
        }
    }

    /// <summary>Destroys the scene's objects (the round, the players, the HUD), as going to the menu does.</summary>
    public static void Unload()
    {
        foreach (GameObject root in Scene)
        {
            if (root != null)
            {
                // At once, as a scene unload: a new lobby may be built right after.
                Object.DestroyImmediate(root);
            }
        }

        Scene.Clear();
    }

    private static void Hold(PlayerControllerB player, GrabbableObject item)
    {
        item.playerHeldBy = player;
        item.isHeld = true;
        item.isPocketed = false;
        player.currentlyHeldObjectServer = item;
        player.isHoldingObject = true;
    }

    private static GameObject Root(string name)
    {
        var root = new GameObject(name);
        Scene.Add(root);
        return root;
    }

    // A player as the game's prefab holds it, kept to what the plug-in and the rig look up.
    private static PlayerControllerB CreatePlayer(Transform ship, int i, QuickMenuManager menu)
    {
        var root = new GameObject(i == 0 ? "Player" : $"Player ({i})");
        root.transform.SetParent(ship, false);
        root.transform.localPosition = new Vector3(i * 2f, 0f, 0f);

        var model = Child(root.transform, "ScavengerModel");
        var body = Child(model, "metarig");
        var spine = Child(body, "spine");
        var armsTarget = Child(spine, "localArmsRotationTarget");
        Child(spine, "spine.001");
        Child(body, "CameraContainer");
        var rig = Child(body, "Rig 1");
        foreach (string part in new[] { "RightArm", "LeftArm", "LookHead", "LookHead2" })
        {
            Child(rig, part).gameObject.AddComponent<Rig>();
        }

        var armsModel = Child(body, "ScavengerModelArmsOnly");
        var armsRig = Child(armsModel, "RigArms");
        foreach (string part in new[] { "FpRightArm", "FpLeftArm" })
        {
            Child(armsRig, part).gameObject.AddComponent<Rig>();
        }

        Child(body, "PlayerPhysicsBox");
        Child(body, "ItemHolder");
        var lod = Child(model, "LOD1");
        var arms = Child(armsModel, "ArmsMesh");

        // The player comes last, so its Awake and OnEnable find the model in place.
        Animator animator = body.gameObject.AddComponent<Animator>();
        var events = body.gameObject.AddComponent<PlayerAnimationEvents>();
        PlayerControllerB player = root.AddComponent<PlayerControllerB>();
        events.thisPlayerController = player;

        player.playerClientId = (ulong)i;
        player.playerUsername = i == 0 ? "Player" : $"Player #{i}";
        player.OwnerClientId = (ulong)i;
        player.isPlayerControlled = true;
        player.playerBodyAnimator = animator;
        player.localArmsRotationTarget = armsTarget;
        player.thisPlayerBody = root.transform;
        player.thisPlayerModel = lod.gameObject.AddComponent<SkinnedMeshRenderer>();
        arms.gameObject.AddComponent<SkinnedMeshRenderer>();
        player.thisPlayerModel.sharedMaterial = new Material(Shader.Find("HDRP/Lit")) { name = "Suit" };
        player.movementAudio = root.AddComponent<AudioSource>();
        player.quickMenuManager = menu;
        return player;
    }

    // The HUD's canvas holds the HUD container (whose parent the plug-in's panel joins), the faded
    // parts, the chat text and the control tips.
    private static void CreateHud(Transform systems)
    {
        var ui = new GameObject("UI");
        ui.transform.SetParent(systems, false);
        var canvasObject = new GameObject("Canvas", typeof(RectTransform));
        canvasObject.transform.SetParent(ui.transform, false);
        var canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        ((RectTransform)canvasObject.transform).sizeDelta = new Vector2(1920f, 1080f);

        var container = Rect(canvasObject.transform, "IngamePlayerHUD");
        var font = new TMP_FontAsset { name = "3270-Regular SDF" };

        HUDElement Part(string name)
        {
            var part = Rect(container, name);
            return new HUDElement { canvasGroup = part.gameObject.AddComponent<CanvasGroup>() };
        }

        var inventory = Part("Inventory");
        var playerInfo = Part("PlayerInfo");
        var chat = Part("Chat");
        var tooltips = Part("Tooltips");

        TextMeshProUGUI Text(Transform parent, string name)
        {
            var text = Rect(parent, name).gameObject.AddComponent<TextMeshProUGUI>();
            text.font = font;
            return text;
        }

        var chatText = Text(chat.canvasGroup.transform, "ChatText");
        var tips = new TextMeshProUGUI[4];
        for (int i = 0; i < tips.Length; i++)
        {
            tips[i] = Text(tooltips.canvasGroup.transform, $"ControlTip{i + 1}");
        }

        var events = new GameObject("EventSystem");
        events.transform.SetParent(systems, false);
        events.AddComponent<EventSystem>();

        var hudObject = new GameObject("HUDManager");
        hudObject.transform.SetParent(systems, false);
        var hud = hudObject.AddComponent<HUDManager>();
        hud.HUDContainer = container.gameObject;
        hud.chatText = chatText;
        hud.controlTipLines = tips;
        hud.Inventory = inventory;
        hud.PlayerInfo = playerInfo;
        hud.Chat = chat;
        hud.Tooltips = tooltips;
    }

    private static Transform Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    // A full-size rect under its parent.
    private static Transform Rect(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return rect;
    }
}
