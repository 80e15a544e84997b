using System.Linq;
using System.Reflection;
using LethalNetworkAPI;
using UnityEngine;
using Xunit;
using TME = TooManyEmotes.Compatibility.TooManyEmotesCompat;

namespace MuchBetterEmotes.Tests;

// Jobs 5 (emote sync) and 6 (emote ends), and the rules they rest on.
public class SyncEndTests
{
    private const string Start = "MuchBetterEmotes_Start";

    private static void Net(int from, int player, int emote) =>
        Transport.Receive(Start, (ulong)from, $"{{\"Player\":{player},\"Emote\":{emote}}}");

    private static string Sent(string targets, int player, int emote) =>
        $"send {Start} to [{targets}] {{\"Player\":{player},\"Emote\":{emote}}}";

    private static int Steps(int player) =>
        Lobby.Player(player).playerBodyAnimator.GetComponent<PlayerAnimationEvents>().footsteps;

    [Fact]
    public void ClientSendsItsEmotesAndPlaysOthers()
    {
        Host.Start(false);
        Host.Key("4");
        Host.Key("4");
        Assert.Equal(new[] { Sent("0", 1, 4), Sent("0", 1, 1004) }, Transport.Sent);

        Net(0, 2, 6);
        Frames.Run(30);
        Assert.Equal(6, Host.Rig(2).Current);
        Assert.True(Host.Rig(2).Output > 0.99f);
        Net(0, 2, 0);
        Frames.Run(30);
        Assert.Equal(0, Host.Rig(2).Current);
        Assert.Equal(0f, Host.Rig(2).Output);
        // The server's echo of the client's own emote changes nothing.
        Net(0, 1, 0);
        Assert.Equal(1004, Host.Rig(1).Current);
        Assert.Empty(Frames.Errors);
    }

    [Fact]
    public void ServerChecksAndRelays()
    {
        Host.Start();
        Host.Key("5");
        Assert.Equal(new[] { Sent("1,2,3", 0, 5) }, Transport.Sent);
        Transport.Clear();

        Net(1, 2, 6);       // not the sender's player
        Net(2, 2, 99);      // no such emote
        Net(2, -1, 6);
        Net(2, 2, 6);
        Frames.Run(30);
        Assert.Equal(new[] { Sent("1,3", 2, 6) }, Transport.Sent);
        Assert.Equal(6, Host.Rig(2).Current);
        Assert.True(Host.Rig(2).Output > 0.99f);

        // A dead player's start is dropped; his stop still goes through.
        Transport.Clear();
        Lobby.Player(3).isPlayerDead = true;
        Net(3, 3, 5);
        Net(3, 3, 0);
        Assert.Equal(new[] { Sent("1,2", 3, 0) }, Transport.Sent);
        Assert.Equal(0, Host.Rig(3).Current);

        // A burst of 16 starts, after the bucket had 4 s to fill up; a stop still goes through.
        Frames.Run(250);
        Transport.Clear();
        for (int i = 0; i < 20; i++)
            Net(2, 2, 6);
        Assert.Equal(16, Transport.Sent.Count);
        Net(2, 2, 0);
        Assert.Equal(Sent("1,3", 2, 0), Transport.Sent[^1]);
    }

    [Fact]
    public void RateBucketBurstRefillAndClock()
    {
        var bucket = new RateBucket(16, 4f);
        Assert.Equal(16, Enumerable.Range(0, 20).Count(_ => bucket.Take(10f)));
        Assert.True(bucket.Take(10.25f));   // 0.25 s at 4/s is one token
        Assert.False(bucket.Take(10.25f));
        Assert.False(bucket.Take(5f));      // the clock went back: nothing added
        Assert.True(bucket.Take(5.25f));    // and refills from the new time
        Assert.Equal(16, Enumerable.Range(0, 20).Count(_ => bucket.Take(1000f))); // capped at 16

        // Size and rate count only for a new index.
        var buckets = new System.Collections.Generic.Dictionary<int, RateBucket>();
        Assert.True(RateBucket.TakeToken(buckets, 1, 0f, 1, 1f));
        Assert.False(RateBucket.TakeToken(buckets, 1, 0f, 16, 1f));
        Assert.True(RateBucket.TakeToken(buckets, 2, 0f, 1, 1f));
    }

    [Fact]
    public void BlendFadesSnapsAndKeepsTheRestFloor()
    {
        var blend = new Blend(3);
        Assert.Equal(new[] { 1f, 0f, 0f }, blend.Weights);
        blend.FadeTo(1, 1f);
        blend.Update(0.5f);
        Assert.Equal(new[] { 0.5f, 0.5f, 0f }, blend.Weights);
        // Begun mid-fade: from where the weights are.
        blend.FadeTo(2, 1f);
        blend.Update(0.5f);
        Assert.Equal(new[] { 0.25f, 0.25f, 0.5f }, blend.Weights);
        blend.Update(0.5f);
        Assert.False(blend.Fading);
        Assert.Equal(new[] { 0.001f, 0f, 0.999f }, blend.Weights);
        Assert.Equal(1f, blend.Share(new[] { 0, 2 }), 5);

        // Back to rest has no floor; a zero duration finishes in one step.
        blend.FadeTo(0, 0f);
        blend.Update(0.01f);
        Assert.Equal(new[] { 1f, 0f, 0f }, blend.Weights);
        Assert.False(blend.Fading);

        blend.Snap(1);
        Assert.Equal(new[] { 0.001f, 0.999f, 0f }, blend.Weights);
        Assert.Equal(1, blend.Target);
        blend.Snap(0);
        Assert.Equal(new[] { 0.999f, 0f, 0f }, blend.Weights);
    }

    [Theory]
    [InlineData(0, 0, true)]
    [InlineData(3, 1010, true)]
    [InlineData(0, 1003, true)]
    [InlineData(-1, 3, false)]
    [InlineData(0, 1, false)]   // the game's own emotes never cross as ours
    [InlineData(0, 14, false)]
    public void StartDataChecksTheRange(int player, int emote, bool valid)
    {
        Assert.Equal(valid, new StartData(player, emote).IsValid);
    }

    // how: the ending; mode: the rig's right after; stop: the owner tells the others.
    [Theory]
    [InlineData("walk", 0, "Falling", false)]
    [InlineData("kill", 0, "Falling", true)]
    [InlineData("tme", 0, "Decay", false)]
    [InlineData("vanilla", 0, "Decay", true)]
    [InlineData("kill", 2, "Falling", false)]   // DecayAfter: falling first...
    [InlineData("leave", 2, "Decay", false)]
    public void EmoteEnds(string how, int player, string mode, bool stop)
    {
        Host.Start();
        try
        {
            if (player == 0)
                Host.Key("5");
            else
                Net(player, player, 5);
            Frames.Run(30);
            Assert.True(Host.Rig(player).Output > 0.99f);
            Transport.Clear();

            switch (how)
            {
                case "walk": Lobby.Player(0).moveInputVector = new Vector2(0f, 1f); break;
                case "kill": Lobby.Kill(player); break;
                case "tme": TME.EmotingPlayers.Add(Lobby.Player(0)); break;
                case "vanilla": Host.Press("<Keyboard>/1", 0); break;
                case "leave": Lobby.Leave(player); break;
            }

            Frames.Run();
            Assert.Equal(0, Host.Rig(player).Current);
            Assert.Equal(mode, Host.Rig(player).Mode.ToString());
            Assert.Equal(stop ? new[] { Sent("1,2,3", 0, 0) } : new string[0], Transport.Sent);
            Frames.Run(60);
            Assert.Equal(0f, Host.Rig(player).Output);
            if (player == 2 && how == "kill")
                Assert.Equal("Decay", Host.Rig(2).Mode.ToString());   // ...then decaying
            Assert.Empty(Frames.Errors);
        }
        finally
        {
            TME.EmotingPlayers.Clear();
        }
    }

    // The rig's output from the game's layer weight (0.3 is full) in each fade mode.
    [Theory]
    [InlineData("Active", 0f, 0.15f, 0.5f)]
    [InlineData("Active", 1f, 0.6f, 1f)]
    [InlineData("Falling", 0.4f, 0.3f, 0.4f)]   // never up
    [InlineData("Falling", 0.4f, 0.06f, 0.2f)]
    [InlineData("Falling", 0.0005f, 0.3f, 0f)]  // leftovers snap to 0
    [InlineData("Decay", 0.6f, 0.3f, 0.5f)]     // a tenth a frame at 100 fps, here 1/60 s
    [InlineData("Off", 1f, 0.3f, 0f)]
    public void OutputFollowsTheMode(string mode, float output, float layer, float expected)
    {
        Host.Start();
        EmoteRig rig = Host.Rig(1);
        rig.Mode = System.Enum.Parse<FadeMode>(mode);
        rig.Output = output;
        MethodInfo get = typeof(PlayerControllerBPatch).GetMethod("GetOutput", BindingFlags.NonPublic | BindingFlags.Static)!;
        Assert.Equal(expected, (float)get.Invoke(null, new object[] { rig, layer, 1f / 60f })!, 4);
        // A long frame never overshoots below 0.
        rig.Mode = FadeMode.Decay;
        Assert.Equal(0f, (float)get.Invoke(null, new object[] { rig, layer, 1f })!);
    }

    // Footsteps are muted only in the walking emotes, and only while the game counts the emote.
    [Theory]
    [InlineData(4, true, 1)]
    [InlineData(6, true, 0)]
    [InlineData(9, true, 0)]
    [InlineData(9, false, 1)]
    public void FootstepsOfAnotherPlayer(int emote, bool emoting, int heard)
    {
        Host.Start();
        Net(2, 2, emote);
        Lobby.Player(2).performingEmote = emoting;
        int before = Steps(2);
        Lobby.Step(2);
        Assert.Equal(heard, Steps(2) - before);
    }

    [Fact]
    public void HeldItemHiddenWhileEmoting()
    {
        Host.Start();
        static bool Shown(GrabbableObject item) => item.GetComponentInChildren<MeshRenderer>(true).enabled;
        GrabbableObject first = Lobby.Give(0);
        Host.Key("6");
        Assert.False(Shown(first));
        int steps = Steps(0);
        Lobby.Step(0);
        Assert.Equal(steps, Steps(0));   // the Griddy's own steps play instead

        // A bag taken in hand mid-emote is hidden, and stays off when pocketed (the game shows it).
        GrabbableObject bag = Lobby.Give(0, true);
        Frames.Run();
        Assert.False(Shown(bag));
        Lobby.Pocket(0);
        Frames.Run();
        Assert.False(Shown(bag));

        Host.Local.moveInputVector = new Vector2(1f, 0f);   // sideways ends the Griddy
        Frames.Run();
        Assert.Equal(0, Host.Rig(0).Current);
        Assert.True(Shown(bag));      // back on the belt
        Assert.False(Shown(first));   // pocketed: the game's to show

        // With the setting off nothing is hidden.
        Host.Local.moveInputVector = Vector2.zero;
        Lobby.Pocket(0);   // the first item back in hand
        ConfigManager.HideHeldItem.Value = false;
        try
        {
            Host.Key("5");
            Assert.Equal(5, Host.Rig(0).Current);
            Assert.True(Shown(first));
        }
        finally
        {
            ConfigManager.HideHeldItem.Value = true;
        }
    }

    [Fact]
    public void PrisyadkaShowsLegsAndFreesTheArms()
    {
        // Twice, each in a new round: the freed copy of the last round is gone with its player.
        for (int round = 0; round < 2; round++)
        {
            Host.Start();
            var player = Host.Local;
            Transform target = player.localArmsRotationTarget;
            var legs = Host.Rig(0).Legs!;
            Host.Key("9");
            Assert.False(legs.forceRenderingOff);
            Assert.Same(player.thisPlayerModel.sharedMaterial, legs.sharedMaterial);
            Assert.NotSame(target, player.localArmsRotationTarget);
            Assert.Same(target.parent.parent, player.localArmsRotationTarget.parent);

            Host.Key("4");
            Assert.True(legs.forceRenderingOff);
            Assert.Same(target, player.localArmsRotationTarget);
        }
    }
}
