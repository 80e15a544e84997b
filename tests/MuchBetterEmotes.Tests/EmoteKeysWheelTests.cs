/*
 * Tests that drive a hosted game frame by frame with simulated keyboard, mouse and gamepad input,
 * checking that emote keys start emotes on the local rig, that CheckConditionsForEmote judges each
 * emote kind, that walking emotes scale movement speed only inside Update, and that the held wheel
 * key opens, picks and closes the wheel; the WheelMath tests need no game. Game tests call
 * Host.Start first, and most call Host.Wait before any input. Point and Stick aim the mouse or
 * right stick relative to the screen centre for one frame. With swaps a config entry only for the
 * length of an action, so the shared settings are back to normal for the next test.
 */
using System;
using System.Reflection;
using BepInEx.Configuration;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Tme = TooManyEmotes.Compatibility.TooManyEmotesCompat;

namespace MuchBetterEmotes.Tests;

// Jobs 3 (emote keys) and 4 (emote wheel), and the rules under them: CheckEmote, the walking
// emotes' speed, WheelMath.
public class EmoteKeysWheelTests
{
    [Fact]
    public void EachEmoteKeyPlaysItsEmote()
    {
        Host.Start();
        Host.Wait();
        EmoteRig rig = Host.Rig(0);
        // 3 and 4 again switch to their second takes; 0 (the sign) last, as it opens the panel.
        foreach ((string key, int id) in new[]
        {
            ("3", 3), ("3", 1003), ("4", 4), ("4", 1004), ("5", 5), ("6", 6), ("7", 7), ("8", 8),
            ("9", 9), ("z", 11), ("y", 12), ("0", 10),
        })
        {
            // The pairs must run in this order, because a second press of 3 or 4 while its emote
            // plays switches to the second take (3, then 1003). Each check needs both Current on
            // the emote's id and Output above 0.99, so the emote must have been chosen and also
            // have reached the rig within the 40 frames.
            Host.Press("<Keyboard>/" + key, 40);
            Assert.Equal(id, rig.Current);
            Assert.True(rig.Output > 0.99f, key);
        }
        // Frames.Errors collects errors raised while frames run; twelve starts in a row must raise
        // none.
        Assert.Empty(Frames.Errors);
    }

    [Fact]
    public void DisabledOrCoolingDownEmoteDoesNotStart()
    {
        Host.Start();
        Host.Wait();
        EmoteRig rig = Host.Rig(0);
        // With Shy turned off, key 5 starts nothing: the rig stays at 0 and the game's
        // performingEmote stays false.
        With(ConfigManager.Shy, false, () => Host.Press("<Keyboard>/5", 40));
        Assert.Equal(0, rig.Current);
        Assert.False(Host.Local.performingEmote);

        // Pressing 5 soon after 4 is refused while the clap's cooldown runs, so the rig keeps 4; a
        // later single-frame press of 5 does switch.
        Host.Press("<Keyboard>/4");
        Host.Press("<Keyboard>/5", 20);
        Assert.Equal(4, rig.Current);
        Host.Key("5", 1);
        Assert.Equal(5, rig.Current);
        // Another player's emotes only come from the network.
        Assert.False(EmoteControl.TryStart(Lobby.Player(1), 3));
    }

    [Theory]
    [InlineData("6", 6)]
    [InlineData("9", 9)]
    public void WalkingEmoteWalksAtItsSpeedAndEndsSideways(string key, int id)
    {
        Host.Start();
        Host.Wait();
        PlayerControllerB player = Host.Local;
        EmoteRig rig = Host.Rig(0);
        Host.Press("<Keyboard>/" + key, 30);
        // Key 6 reads the Griddy speed setting and key 9 the Prisyadka one.
        float speed = id == 6 ? ConfigManager.GriddySpeed.Value : ConfigManager.PrisyadkaSpeed.Value;

        // A sideways input of 0.29 is just under the 0.3 that ends a walking emote, so the emote
        // keeps going while the player moves diagonally.
        player.moveInputVector = new Vector2(0.29f, 1f);
        Vector3 from = player.transform.position;
        Frames.Run(60);
        Assert.Equal(id, rig.Current);
        float walked = Vector3.Distance(from, player.transform.position);
        // The expected distance is 4.6 × speed × |(0.29, 1)|; the magnitude is about 1.041, so a
        // speed setting of 1 would cover about 4.79.
        Assert.Equal(4.6f * speed * new Vector2(0.29f, 1f).magnitude, walked, 0.01f);
        // Only within Update: the game's speed is back between frames, exactly.
        Assert.Equal(4.6f, player.movementSpeed);

        // Moving the sideways input to 0.3 crosses the limit, and a single frame ends the emote
        // without leaving the speed changed.
        player.moveInputVector = new Vector2(0.3f, 1f);
        Frames.Run();
        Assert.Equal(0, rig.Current);
        Assert.Equal(4.6f, player.movementSpeed);
    }

    [Fact]
    public void SignNeedsStandingAndMoveWhileEmotingLetsOthersWalk()
    {
        Host.Start();
        Host.Wait();
        EmoteRig rig = Host.Rig(0);
        // Two frames of forward input make the player move before any key is pressed, so with Move
        // While Emoting off the clap is refused.
        Host.Local.moveInputVector = new Vector2(0f, 1f);
        Frames.Run(2);
        Host.Press("<Keyboard>/4");
        Assert.Equal(0, rig.Current);
        With(ConfigManager.MoveWhileEmoting, true, () =>
        {
            // Even with Move While Emoting on, the sign still needs the player standing, so key 0
            // is refused while the clap key is then accepted.
            Host.Press("<Keyboard>/0");
            Assert.Equal(0, rig.Current);
            Host.Press("<Keyboard>/4", 30);
            Assert.Equal(4, rig.Current);
            Assert.True(rig.Output > 0.99f);
        });
        // Off again, the walking clap ends at the next Update.
        Frames.Run();
        Assert.Equal(0, rig.Current);
    }

    // Flags: w walking, x sideways 0.3, s sprinting, t typing, c crouching, p a game emote playing,
    // m Move While Emoting, e TooManyEmotes drives the player.
    [Theory]
    [InlineData(6, "w", true)]
    [InlineData(6, "wx", false)]
    [InlineData(9, "ws", false)]
    [InlineData(9, "t", false)]
    [InlineData(6, "c", false)]
    [InlineData(10, "t", true)]
    [InlineData(10, "wm", false)]
    [InlineData(1010, "w", false)]
    [InlineData(1010, "wm", true)]
    [InlineData(1010, "tm", true)]
    [InlineData(3, "w", false)]
    [InlineData(3, "wm", true)]
    [InlineData(3, "wms", false)]
    [InlineData(3, "wmt", false)]
    [InlineData(1, "wm", true)]
    [InlineData(1, "wme", false)]
    [InlineData(0, "wmp", true)]
    [InlineData(0, "wm", false)]
    public void CheckEmoteJudgesEachKind(int requested, string flags, bool allowed)
    {
        Host.Start();
        PlayerControllerB player = Host.Local;
        player.isWalking = flags.Contains('w');
        player.moveInputVector = new Vector2(flags.Contains('x') ? 0.3f : 0f, player.isWalking ? 1f : 0f);
        player.isSprinting = flags.Contains('s');
        player.isTypingChat = flags.Contains('t');
        player.isCrouching = flags.Contains('c');
        player.performingEmote = flags.Contains('p');
        if (flags.Contains('e'))
            Tme.EmotingPlayers.Add(player);
        // Requested tells the patched check which emote is being asked for. For example, row (3,
        // "wms") fails: walking is allowed for 3 when Move While Emoting is on, but sprinting
        // still refuses it.
        Host.Rig(0).Requested = requested;
        try
        {
            With(ConfigManager.MoveWhileEmoting, flags.Contains('m'), () => Assert.Equal(allowed, player.CheckConditionsForEmote()));
        }
        finally
        {
            // Requested and the TooManyEmotes set are shared state, so they are reset even when
            // the assertion fails; otherwise later tests would inherit a pending request or a
            // blocked player.
            Host.Rig(0).Requested = 0;
            Tme.EmotingPlayers.Remove(player);
        }
    }

    [Fact]
    public void SpeedIsUndoneKeepingChangesMadeDuringUpdate()
    {
        Host.Start();
        PlayerControllerB player = Host.Local;
        EmoteRig rig = Host.Rig(0);
        // Setting performingEmote and Current directly puts the local player in the Griddy without
        // any input, so each patch step can be called on its own.
        player.performingEmote = true;
        rig.Current = 6;
        With(ConfigManager.GriddySpeed, 0.5f, () =>
        {
            player.movementSpeed = 4f;
            // ApplySpeed multiplies the speed by the Griddy setting: 4 × 0.5 = 2.
            Patch("ApplySpeed", player);
            Assert.Equal(2f, player.movementSpeed);
            // Something else sets the speed within Update: only the multiplier is taken back.
            player.movementSpeed = 3f;
            // UndoSpeed removes only the factor from whatever speed is there now: 3 / 0.5 = 6,
            // rather than restoring the earlier 4 and losing the change made in between.
            Patch("UndoSpeed", player);
            Assert.Equal(6f, player.movementSpeed);
            // The finalizer after the postfix leaves it.
            Patch("ResetSpeed", player);
            Assert.Equal(6f, player.movementSpeed);
        });

        // Standing emotes and other players' are left alone.
        rig.Current = 4;
        // Current 4 is a standing emote, so ApplySpeed leaves the 6 from before untouched.
        Patch("ApplySpeed", player);
        Assert.Equal(6f, player.movementSpeed);
        PlayerControllerB other = Lobby.Player(1);
        other.performingEmote = true;
        Host.Rig(1).Current = 6;
        Patch("ApplySpeed", other);
        // The other player's speed stays at 4.6, which is the game's untouched speed, even though
        // his rig is in the Griddy.
        Assert.Equal(4.6f, other.movementSpeed);
    }

    [Fact]
    public void HeldWheelKeyOpensPicksAndStarts()
    {
        Host.Start();
        Host.Wait();
        PlayerControllerB player = Host.Local;
        // Holding v for two frames opens the wheel; it shows and confines the cursor and marks the
        // quick menu open, so the game's own menu handling sees a menu.
        OpenWheel();
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        Assert.True(player.quickMenuManager.isMenuOpen);
        Assert.Contains("Page 1/2", WheelText("PageNumber"));

        // 112.5° at radius 120 from the centre lands in the ring on the slot that shows Middle
        // Finger with its key.
        Point(112.5f, 120f);
        Assert.Equal("Middle Finger\n[3]", WheelText("EmoteInfo"));
        // Releasing v starts the pointed emote, closes the menu, and locks and hides the cursor
        // again.
        InputSystem.Set("<Keyboard>/v", 0f);
        Frames.Run(30);
        Assert.Equal(3, Host.Rig(0).Current);
        Assert.True(Host.Rig(0).Output > 0.99f);
        Assert.False(player.quickMenuManager.isMenuOpen);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);

        // Death closes it.
        OpenWheel();
        Assert.True(EmoteWheel.Current.gameObject.activeSelf);
        // Killing the local player must hide the wheel within one frame, without v being released.
        Lobby.Kill(0);
        Frames.Run();
        Assert.False(EmoteWheel.Current.gameObject.activeSelf);
        Assert.False(player.quickMenuManager.isMenuOpen);
    }

    // With the clap playing, the wheel is released after: the mouse in the centre, far outside
    // (Stop Outside Slots on, or off: the slot that way), on Dance, on page 2's last slot, at a slot
    // with Shy disabled (the Griddy moves up), or with the stick (inside the deadzone: nothing).
    [Theory]
    [InlineData("centre", 0, false)]
    [InlineData("outside", 0, false)]
    [InlineData("outside-keep", 3, true)]
    [InlineData("dance", 0, true)]
    [InlineData("page", 13, true)]
    [InlineData("noshy", 6, true)]
    [InlineData("stick", 3, true)]
    [InlineData("stick-centre", 4, true)]
    public void WheelReleaseStartsStopsOrPlaysGameEmote(string how, int current, bool emoting)
    {
        Host.Start();
        // The clap is started first, so every case shows what a release does to an emote that is
        // already playing.
        Host.Key("4", 1);
        Host.Wait();
        // Stop Outside Slots is off only for "outside-keep", and Shy is off only for "noshy",
        // where the Griddy moves up into Shy's slot.
        With(ConfigManager.StopOutside, how != "outside-keep", () => With(ConfigManager.Shy, how != "noshy", () =>
        {
            OpenWheel();
            switch (how)
            {
                case "centre": Point(0f, 0f); break;
                case "outside" or "outside-keep": Point(112.5f, 400f); break;
                case "dance": Point(22.5f, 120f); break;
                // Pressing d turns to page 2 before the mouse moves, so 202.5° picks 13 there, not
                // Shy's slot on page 1.
                case "page": Host.Press("<Keyboard>/d"); Point(202.5f, 120f); break;
                case "noshy": Point(202.5f, 120f); break;
                case "stick": Stick(112.5f, 0.9f); break;
                // A tilt of 0.1 stays inside the deadzone, so nothing is picked and the clap (4)
                // keeps playing.
                case "stick-centre": Stick(112.5f, 0.1f); break;
            }
            if (how == "centre")
                Assert.Equal("Stop", WheelText("EmoteInfo"));
            InputSystem.Set("<Keyboard>/v", 0f);
            // Five frames after the release give a started emote or a stop time to reach the rig
            // before the asserts.
            Frames.Run(5);
        }));
        Assert.Equal(current, Host.Rig(0).Current);
        Assert.Equal(emoting, Host.Local.performingEmote);
        Assert.False(Host.Local.quickMenuManager.isMenuOpen);
    }

    [Fact]
    public void WheelMathZonesBlocksAndPages()
    {
        // The same point (100, 0) is Ring when the third argument is 1 and Center when it is 2;
        // (0, -170) lies past the ring.
        Assert.Equal(WheelZone.Ring, WheelMath.Zone(100f, 0f, 1f));
        Assert.Equal(WheelZone.Center, WheelMath.Zone(100f, 0f, 2f));
        Assert.Equal(WheelZone.Outside, WheelMath.Zone(0f, -170f, 1f));

        // Eight 45° blocks from -1 (0..45°) to 6 (straight right, 360°).
        Assert.Equal(-1, Block(22.5f));
        Assert.Equal(0, Block(90f));
        Assert.Equal(2, Block(180f));
        // Block takes a direction as cosine and sine, so (1, 0), straight right, is the last
        // block, 6.
        Assert.Equal(6, WheelMath.Block(1f, 0f));

        // Pick reads the layout at index (block + 1) + 8 × page. Block 3 on page 1 is index 12,
        // which holds 13; block 4 there is index 13, past the end, so it gives 0 (no emote).
        int[] all = WheelMath.Layout(_ => true);
        Assert.Equal(2, WheelMath.PageCount(all.Length));
        Assert.Equal(1, WheelMath.Pick(all, -1, 0));
        Assert.Equal(8, WheelMath.Pick(all, 6, 0));
        Assert.Equal(9, WheelMath.Pick(all, -1, 1));
        Assert.Equal(13, WheelMath.Pick(all, 3, 1));
        Assert.Equal(0, WheelMath.Pick(all, 4, 1));

        // 1 and 2 stay in the layout even though the filter refuses them, so the game's own emotes
        // are always offered.
        int[] few = WheelMath.Layout(id => id > 10);
        Assert.Equal(new[] { 1, 2, 11, 12, 13 }, few);
        Assert.Equal(1, WheelMath.PageCount(few.Length));
        // Page 1 is asked for when there is only one page, so ClampPage brings it back to 0.
        Assert.Equal(0, WheelMath.ClampPage(1, 1));
    }

    [Fact]
    public void WheelMathStopsOnlyWhereTheMouseLeavesTheSlots()
    {
        // In the ring, releasing stops the emote only on an empty slot (id 0); a true second flag
        // keeps Center from stopping, and a false third flag keeps Outside from stopping.
        Assert.True(WheelMath.Stops(WheelZone.Center, false, true, 0));
        Assert.True(WheelMath.Stops(WheelZone.Outside, false, true, 0));
        Assert.True(WheelMath.Stops(WheelZone.Ring, false, true, 0));
        Assert.False(WheelMath.Stops(WheelZone.Ring, false, true, 5));
        Assert.False(WheelMath.Stops(WheelZone.Center, true, true, 0));
        Assert.False(WheelMath.Stops(WheelZone.Outside, false, false, 0));

        Assert.True(WheelMath.HasSlot(WheelZone.Outside, false));
        Assert.False(WheelMath.HasSlot(WheelZone.Outside, true));
        Assert.False(WheelMath.HasSlot(WheelZone.Center, false));

        // GetAction gives Stop or None when told to stop, depending on the third flag; id 2 gives
        // Vanilla; 13 with the flag gives Start; an empty slot and the second take 1003 give None.
        Assert.Equal(WheelAction.Stop, WheelMath.GetAction(true, 5, true));
        Assert.Equal(WheelAction.None, WheelMath.GetAction(true, 5, false));
        Assert.Equal(WheelAction.Vanilla, WheelMath.GetAction(false, 2, false));
        Assert.Equal(WheelAction.Start, WheelMath.GetAction(false, 13, true));
        Assert.Equal(WheelAction.None, WheelMath.GetAction(false, 0, true));
        Assert.Equal(WheelAction.None, WheelMath.GetAction(false, 1003, false));
    }

    private static int Block(float degrees)
    {
        float a = degrees * Mathf.Deg2Rad;
        // The angle is turned into a unit vector, as WheelMath.Block expects a direction rather
        // than degrees.
        return WheelMath.Block(MathF.Cos(a), MathF.Sin(a));
    }

    private static void OpenWheel()
    {
        InputSystem.Set("<Keyboard>/v", 1f);
        Frames.Run(2);
    }

    // The mouse at an angle and distance from the screen's centre, for a frame.
    private static void Point(float degrees, float radius)
    {
        float a = degrees * Mathf.Deg2Rad;
        // (960, 540) is taken as the screen's centre; the radius is added along the angle.
        InputSystem.Set("<Mouse>/position", 960f + radius * MathF.Cos(a), 540f + radius * MathF.Sin(a));
        Frames.Run();
    }

    private static void Stick(float degrees, float tilt)
    {
        float a = degrees * Mathf.Deg2Rad;
        // The tilt sets the stick vector's length, which is compared with the controller deadzone
        // (0.1 is inside it, 0.9 is outside).
        InputSystem.Set("<Gamepad>/rightStick", tilt * MathF.Cos(a), tilt * MathF.Sin(a));
        Frames.Run();
    }

    private static string WheelText(string name) =>
        EmoteWheel.Current.transform.Find("Graphics/" + name).GetComponent<Text>().text;

    private static void Patch(string name, PlayerControllerB player) =>
        typeof(PlayerControllerBPatch).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { player });

    private static void With<T>(ConfigEntry<T> entry, T value, Action action)
    {
        T old = entry.Value;
        entry.Value = value;
        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so a failing assertion inside the action cannot leave the
            // setting changed for later tests.
            entry.Value = old;
        }
    }
}
