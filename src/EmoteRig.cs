using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Experimental.Animations;
using UnityEngine.Playables;

namespace MuchBetterEmotes;

/// <summary>
/// A player's emote state and the playable graph that lays this add-on's clips over the body
/// animator. Sits on the body animator's object, where clip events and <see cref="Of"/> find it.
/// </summary>
internal sealed class EmoteRig : MonoBehaviour
{
    // Seconds of cross-fade when a clip replaces another that is still showing (3 -> 1003).
    private const float SwitchFade = 0.25f;

    public GameObject? Sign;
    public MeshRenderer? Board;
    public MeshRenderer? Back;
    public Renderer? Legs;

    /// <summary>The emote playing, 0 for none.</summary>
    public int Current;

    /// <summary>The emote asked of the game's PerformEmote, 0 outside that call.</summary>
    public int Requested;

    /// <summary>How much the rig covers the body animator, 0..1; set each frame by the patch.</summary>
    public float Output;

    public float SpeedOriginal;
    public float SpeedApplied;
    public float SpeedMultiplier;

    private FadeMode _mode;
    private float _modeSince;

    private PlayableGraph _graph;
    private AnimationPlayableOutput _output;
    private AnimationMixerPlayable _mixer;
    private AnimationClipPlayable[] _clips = Array.Empty<AnimationClipPlayable>();
    private Blend? _blend;

    /// <summary>The player's constraint weights, turned down while the rig shows.</summary>
    public PartWeights Weights { get; } = new();

    /// <summary>True once the playable graph exists.</summary>
    public bool Built { get => _graph.IsValid(); }

    /// <summary>
    /// How the output follows the game's emote layer. DecayAfter reads as Falling for
    /// Constants.Rig.StopFade seconds and as Decay after, so the output code knows only those two.
    /// </summary>
    public FadeMode Mode
    {
        get => _mode != FadeMode.DecayAfter ? _mode
            : Time.time - _modeSince < Constants.Rig.StopFade ? FadeMode.Falling : FadeMode.Decay;
        set
        {
            _mode = value;
            _modeSince = Time.time;
        }
    }

    /// <summary>The rig of a player, or null for no player or one without a rig.</summary>
    public static EmoteRig? Of(PlayerControllerB? player)
    {
        if (player == null || player.playerBodyAnimator == null)
            return null;
        return player.playerBodyAnimator.GetComponent<EmoteRig>();
    }

    /// <summary>
    /// Shows emote <paramref name="id"/>: sets Current, cuts to its clip when the rig is idle (the
    /// output still rises with the game's layer weight) or fades over from the clip on show, and
    /// starts the clip from its beginning.
    /// </summary>
    public void Play(int id)
    {
        Current = id;
        Build();
        int input = EmoteDefs.Find(id)?.Input ?? 0;
        if (_blend == null || input <= 0 || input >= _clips.Length)
            return;

        if (Output <= 0f)
            _blend.Snap(input);
        else
            _blend.FadeTo(input, SwitchFade);
        _clips[input].SetTime(0);

        if (id == 4 || id == 1004)
            Clap(id);
    }

    /// <summary>Moves the blend on and hands its weights and the output to the graph.</summary>
    public void Apply(float dt)
    {
        Build();
        if (_blend == null)
            return;

        _blend.Update(dt);
        IReadOnlyList<float> weights = _blend.Weights;
        for (int i = 0; i < weights.Count; i++)
            _mixer.SetInputWeight(i, weights[i]);
        _output.SetWeight(Output);
    }

    private void Build()
    {
        AnimationClip?[] clips = AssetsLoader.Clips;
        if (Built || clips.Length == 0)
            return;

        _graph = PlayableGraph.Create(name + " Emotes");
        _output = AnimationPlayableOutput.Create(_graph, "Emotes", GetComponent<Animator>());
        // Above the animator's own controller, so the rig wins wherever its weight reaches.
        _output.SetSortingOrder(Constants.Rig.SortingOrder);
        _output.SetWeight(0f);
        _mixer = AnimationMixerPlayable.Create(_graph, clips.Length);
        _output.SetSourcePlayable(_mixer);

        _clips = new AnimationClipPlayable[clips.Length];
        for (int i = 0; i < clips.Length; i++)
        {
            _clips[i] = AnimationClipPlayable.Create(_graph, clips[i]);
            _graph.Connect(_clips[i], 0, _mixer, i);
        }

        _blend = new Blend(clips.Length);
        _graph.Play();
    }

    private void Clap(int id)
    {
        AudioClip[] claps = AssetsLoader.Claps;
        PlayerControllerB? player = GetComponentInParent<PlayerControllerB>();
        if (claps.Length == 0 || player == null || player.movementAudio == null)
            return;
        // One clap sound per clap emote, the first for 4 and the second for 1004.
        player.movementAudio.PlayOneShot(claps[(id == 1004 ? 1 : 0) % claps.Length]);
    }

    private void OnDestroy()
    {
        if (Built)
            _graph.Destroy();
    }

    /// <summary>
    /// The player's arm, first-person arm and head-look constraints (one per RigPart): they give
    /// way as the rig's output rises and come back as it falls.
    /// </summary>
    internal sealed class PartWeights
    {
        private static readonly string[] Names = Enum.GetNames(typeof(RigPart));

        private readonly UnityEngine.Animations.Rigging.Rig?[] _parts =
            new UnityEngine.Animations.Rigging.Rig?[Names.Length];
        // The game's weights when the rig took over, given back once the output is 0 again.
        private readonly float[] _base = new float[Names.Length];
        private bool _found;
        private bool _taken;

        public void Apply(EmoteRig rig)
        {
            if (!_found)
                Find(rig);

            if (!_taken)
            {
                if (rig.Output <= 0f)
                    return;
                for (int i = 0; i < _parts.Length; i++)
                    _base[i] = _parts[i] != null ? _parts[i]!.weight : 0f;
                _taken = true;
            }

            for (int i = 0; i < _parts.Length; i++)
            {
                if (_parts[i] != null)
                    _parts[i]!.weight = _base[i] * (1f - rig.Output);
            }

            // At 0 the weights are the game's again, and the game is left to set them.
            if (rig.Output <= 0f)
                _taken = false;
        }

        // Once: the parts are found by name anywhere under the player.
        private void Find(EmoteRig rig)
        {
            _found = true;
            PlayerControllerB? player = rig.GetComponentInParent<PlayerControllerB>();
            if (player == null)
                return;

            foreach (UnityEngine.Animations.Rigging.Rig part in
                player.GetComponentsInChildren<UnityEngine.Animations.Rigging.Rig>(true))
            {
                int i = Array.IndexOf(Names, part.gameObject.name);
                if (i >= 0 && _parts[i] == null)
                    _parts[i] = part;
            }
        }
    }
}
