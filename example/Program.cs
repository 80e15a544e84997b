// The host's part for Much Better Emotes (what BepInEx, Unity and the game do around the plug-in):
// loads the plug-in from its build folder the way BepInEx does, builds a lobby in the stand-in game,
// then takes a player's input as lines from standard input, one input each (see Usage). Everything
// the engine and the game do lives in the stand-ins (stubs/); this file only parses and calls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalNetworkAPI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

const string Usage = """
    usage: dotnet run --project example -- [--client] [--dir DIR] [--with lethalconfig,toomanyemotes,lcvr,firstpersonview]
    stdin, one input a line:
      frame [N] | key NAME down|up | mouse X Y | mouse left|right down|up | scroll DY
      pad CONTROL X [Y] | type TEXT (\n Enter, \e Escape, \b Backspace) | click PATH | point PATH U V [drag]
      net NAME FROM JSON | player I FIELD VALUE (held item|beltbag, tme true|false for TooManyEmotes)
      game round|disconnect|join I|leave I|kill I|pocket I|step I | show | save FILE.ppm [I]
      config NAME VALUE (a LethalConfig menu item, --with lethalconfig)
    """;

bool host = true;
string dir = Path.Combine(Path.GetTempPath(), "muchbetteremotes-" + Guid.NewGuid().ToString("N")[..8]);
var mods = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--client": host = false; break;
        case "--dir": dir = Path.GetFullPath(args[++i]); break;
        case "--with": mods.AddRange(args[++i].Split(',', StringSplitOptions.RemoveEmptyEntries)); break;
        default: Console.Error.WriteLine(Usage); return 2;
    }
}

// BepInEx's folders: the config under DIR/BepInEx/config, the game's save folder (drawings) DIR.
Paths.ConfigPath = Path.Combine(dir, "BepInEx", "config");
Directory.CreateDirectory(Paths.ConfigPath);
Application.persistentDataPath = dir;
Console.WriteLine($"# folder {dir}, {(host ? "host (client 0)" : "client (client 1)")}");

Transport.OnSent += Console.WriteLine;
foreach (string mod in mods)
    Mods.Register(mod);
Chainloader.LoadPlugin(typeof(MuchBetterEmotes.Plugin));
Lobby.Create(host);

var seen = new Dictionary<ulong, (Vector3 At, float Time)>();
string? line;
while ((line = Console.ReadLine()) != null)
{
    string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0 || w[0].StartsWith('#'))
        continue;
    try
    {
        Run(w, line.Trim());
    }
    catch (Exception ex)
    {
        Console.WriteLine($"! {line.Trim()}: {ex.Message}");
    }
}
return 0;

void Run(string[] w, string raw)
{
    switch (w[0])
    {
        case "frame":
            Frames.Run(w.Length > 1 ? int.Parse(w[1]) : 1);
            break;
        case "key":
            Set("<Keyboard>/" + w[1], Down(w[2]));
            break;
        case "mouse" when w[1] is "left" or "right":
            Set($"<Mouse>/{w[1]}Button", Down(w[2]));
            break;
        case "mouse":
            InputSystem.Set("<Mouse>/position", F(w[1]), F(w[2]));
            break;
        case "scroll":
            InputSystem.Set("<Mouse>/scroll", 0f, F(w[1]));
            break;
        case "pad" when w.Length > 3:
            InputSystem.Set("<Gamepad>/" + w[1], F(w[2]), F(w[3]));
            break;
        case "pad":
            Set("<Gamepad>/" + w[1], F(w[2]));
            break;
        case "type":
            string text = raw.Substring(4).TrimStart().Replace("\\n", "\n").Replace("\\e", "\u001b").Replace("\\b", "\b");
            if (!HostUI.Type(text))
                Console.WriteLine("! type: no input field has the focus");
            break;
        case "click":
            if (!HostUI.Click(FindOnHud(w[1]).gameObject))
                Console.WriteLine($"! click: {w[1]} takes no click");
            break;
        case "point":
            var rect = (RectTransform)FindOnHud(w[1]);
            Vector2 screen = HostUI.ScreenPoint(rect, new Vector2(F(w[2]), F(w[3])));
            bool taken = w.Length > 4 && w[4] == "drag" ? HostUI.Drag(screen) : HostUI.PointerDown(rect.gameObject, screen);
            if (!taken)
                Console.WriteLine($"! point: {w[1]} takes no press or drag");
            break;
        case "net":
            Transport.Receive(w[1], ulong.Parse(w[2]), raw.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries)[3]);
            break;
        case "player":
            SetPlayer(Lobby.Player(int.Parse(w[1])), w[2], w[3]);
            break;
        case "game":
            Game(w[1], w.Length > 2 ? int.Parse(w[2]) : -1);
            break;
        case "show":
            Show();
            break;
        case "save":
            Save(w[1], w.Length > 2 ? Lobby.Player(int.Parse(w[2])) : GameNetworkManager.Instance.localPlayerController);
            break;
        case "config":
            Config(w[1..]);
            break;
        default:
            Console.WriteLine("! unknown input: " + raw + "\n" + Usage);
            break;
    }
}

static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

static float Down(string s) => s switch
{
    "down" => 1f,
    "up" => 0f,
    _ => throw new FormatException("down or up"),
};

static void Set(string path, float value)
{
    if (InputSystem.FindControl(path) == null)
        throw new ArgumentException("no control " + path);
    InputSystem.Set(path, value);
}

void Game(string what, int i)
{
    switch (what)
    {
        case "round": Lobby.Create(host); break;
        case "disconnect": Lobby.Disconnect(); break;
        case "join": Lobby.Join(i); break;
        case "leave": Lobby.Leave(i); break;
        case "kill": Lobby.Kill(i); break;
        case "pocket": Lobby.Pocket(i); break;
        case "step": Lobby.Step(i); break;
        default: throw new FormatException("game round|disconnect|join I|leave I|kill I|pocket I|step I");
    }
}

// A game field of a player by its name, read as the field's type; "held" and "tme" are the host's.
static void SetPlayer(PlayerControllerB player, string field, string value)
{
    if (field == "held")
    {
        Lobby.Give((int)player.playerClientId, value == "beltbag");
        return;
    }
    if (field == "tme")
    {
        if (bool.Parse(value))
            TooManyEmotes.Compatibility.TooManyEmotesCompat.EmotingPlayers.Add(player);
        else
            TooManyEmotes.Compatibility.TooManyEmotesCompat.EmotingPlayers.Remove(player);
        return;
    }
    FieldInfo info = typeof(PlayerControllerB).GetField(field) ?? throw new ArgumentException("no field " + field);
    object parsed = info.FieldType == typeof(Vector2)
        ? new Vector2(F(value.Split(',')[0]), F(value.Split(',')[1]))
        : Convert.ChangeType(value, info.FieldType, CultureInfo.InvariantCulture);
    info.SetValue(player, parsed);
}

// The HUD object at PATH: from the canvas, or from the first object under it that has PATH, active first.
static Transform FindOnHud(string path)
{
    Transform canvas = HUDManager.Instance.HUDContainer.transform.parent;
    IEnumerable<Transform> nodes = canvas.GetComponentsInChildren<Transform>(true);
    List<Transform> found = nodes.Select(n => n.Find(path)).Where(t => t != null).ToList();
    return found.FirstOrDefault(t => t.gameObject.activeInHierarchy) ?? found.FirstOrDefault()
        ?? throw new ArgumentException("nothing at " + path + " on the HUD");
}

// What the screen shows: each player's emote, every active text on the HUD, the messages sent.
// The speed walked is the distance since the last show over the time since (the plug-in's speed
// change lasts only within the player's Update, so movementSpeed reads the game's own between frames).
void Show()
{
    Console.WriteLine($"== frame {Time.frameCount}, t {Time.time:0.000}s, cursor {Cursor.lockState} {(Cursor.visible ? "visible" : "hidden")}");
    if (StartOfRound.Instance == null || HUDManager.Instance == null)
    {
        Console.WriteLine("no lobby (game round builds one)");
        return;
    }
    foreach (PlayerControllerB p in StartOfRound.Instance.allPlayerScripts)
    {
        Console.WriteLine($"player {p.playerClientId} {p.playerUsername}: {Rig(p)}, game emote {p.performingEmote} " +
            $"weight {p.emoteLayerWeight:0.00}, speed {p.movementSpeed:0.00} walked {Walked(p):0.00}/s" +
            $"{(p.isPlayerDead ? ", dead" : "")}{(p.isTypingChat ? ", typing" : "")}{Body(p)}");
    }
    Transform canvas = HUDManager.Instance.HUDContainer.transform.parent;
    foreach (Component c in canvas.GetComponentsInChildren<Component>(false))
    {
        string? text = c switch
        {
            TMP_Text t => t.text,
            Text t => t.text,
            TMP_InputField f => "[" + f.text + "]" + (f.isFocused ? " (typing)" : ""),
            _ => null,
        };
        if (!string.IsNullOrEmpty(text))
            Console.WriteLine($"hud {PathOf(c.transform, canvas)}{Faded(c.transform)}: {text.Replace("\n", " | ")}");
    }
    // The gamepad's drawn cursor (an image, no text) and the mouse device that drives the pointer.
    foreach (Transform t in canvas.GetComponentsInChildren<Transform>(false).Where(t => t.name == "PadCursor"))
        Console.WriteLine($"hud {PathOf(t, canvas)}: shown at {t.localPosition.x:0},{t.localPosition.y:0}, mouse {Mouse.current?.name}");
    // LethalConfig's menu, as the player sees it there (empty unless LethalConfig is loaded).
    foreach (BaseConfigItem item in LethalConfigManager.Items)
    {
        string kind = item is FloatSliderConfigItem slider ? $"slider {slider.Min}..{slider.Max}" : "check box";
        Console.WriteLine($"menu [{item.Section}] {item.Name}: {kind}, {item.BaseConfigEntry.GetSerializedValue()}");
    }
    Console.WriteLine($"sent {Transport.Sent.Count} message(s)");
    foreach (string sent in Transport.Sent)
        Console.WriteLine("  " + sent);
}

float Walked(PlayerControllerB p)
{
    Vector3 now = p.transform.position;
    (Vector3 at, float time) = seen.TryGetValue(p.playerClientId, out var last) ? last : (now, Time.time);
    seen[p.playerClientId] = (now, Time.time);
    return Time.time > time ? Vector3.Distance(now, at) / (Time.time - time) : 0f;
}

// What else the player shows: footsteps heard, the held item, first-person legs, a freed arms target.
static string Body(PlayerControllerB p)
{
    int steps = p.playerBodyAnimator.GetComponent<PlayerAnimationEvents>().footsteps;
    GrabbableObject? held = p.currentlyHeldObjectServer;
    GrabbableObject? bag = p.ItemSlots.FirstOrDefault(i => i is BeltBagItem && i.isPocketed);
    string Seen(GrabbableObject item) => item.GetComponentInChildren<MeshRenderer>(true).enabled ? "shown" : "hidden";
    bool legs = p.GetComponentsInChildren<SkinnedMeshRenderer>(true).Any(r => r.gameObject.name == "LEGS" && !r.forceRenderingOff);
    return $", steps {steps}" + (held != null ? $", holds {held.name} {Seen(held)}" : "") + (bag != null ? $", belt bag {Seen(bag)}" : "")
        + (legs ? ", legs shown" : "") + (p.localArmsRotationTarget.name != "localArmsRotationTarget" ? ", arms target free" : "");
}

// The plug-in's rig (internal to it) as the host sees it: its public fields, read by name.
static string Rig(PlayerControllerB player)
{
    Component rig = player.playerBodyAnimator.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == "EmoteRig");
    if (rig == null)
        return "no rig";
    Type type = rig.GetType();
    object Get(string name) => (object)type.GetField(name)?.GetValue(rig) ?? type.GetProperty(name)?.GetValue(rig);
    return $"emote {Get("Current")}, rig output {Get("Output"):0.00} {Get("Mode")}";
}

static string PathOf(Transform t, Transform root) => t == root || t.parent == null ? "" : (t.parent == root ? "" : PathOf(t.parent, root) + "/") + t.name;

// Marks a text whose CanvasGroup fades it out (the HUD hidden while drawing).
static string Faded(Transform t)
{
    for (; t != null; t = t.parent)
    {
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        if (group != null && group.alpha < 0.01f)
            return " (faded out)";
    }
    return "";
}

// A change in LethalConfig's menu: the item named NAME (it may have spaces) takes the last word,
// applied through its entry as the menu does, so SettingChanged runs and the .cfg file is saved.
static void Config(string[] w)
{
    string name = string.Join(' ', w[..^1]);
    BaseConfigItem? item = LethalConfigManager.Items.FirstOrDefault(i => i.Name == name);
    if (item == null)
    {
        Console.WriteLine(LethalConfigManager.Items.Count == 0 ? "! config: LethalConfig is not loaded (--with lethalconfig)"
            : $"! config: LethalConfig's menu has no item \"{name}\"");
        return;
    }
    item.BaseConfigEntry.SetSerializedValue(w[^1]);
    Console.WriteLine($"config [{item.Section}] {item.Name} = {item.BaseConfigEntry.GetSerializedValue()}");
}

// A player's sign as the board's material shows it, as a binary PPM (P6), top row first.
static void Save(string file, PlayerControllerB player)
{
    Transform sign = player.playerBodyAnimator.transform.Find("Sign") ?? throw new InvalidOperationException($"player {player.playerClientId} has no sign");
    var texture = (Texture2D)sign.GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_BaseColorMap");
    Color32[] pixels = texture.GetPixels32();
    using var stream = File.Create(file);
    byte[] head = System.Text.Encoding.ASCII.GetBytes($"P6\n{texture.width} {texture.height}\n255\n");
    stream.Write(head);
    for (int y = texture.height - 1; y >= 0; y--)
    {
        for (int x = 0; x < texture.width; x++)
        {
            Color32 c = pixels[y * texture.width + x];
            stream.Write(new[] { c.r, c.g, c.b });
        }
    }
    Console.WriteLine($"saved {file} ({texture.width}x{texture.height})");
}
