// Stand-in for UnityEngine.Playables, UnityEngine.Animations and the sorting-order extension of
// UnityEngine.Experimental.Animations (Unity can't be had here): plain holders of what is set.
// A graph keeps its playables (inputs, weights, time, speed) and outputs (source, weight, target
// Animator, sorting order); Evaluate(dt) and each frame of a playing graph (not in Manual mode)
// move the time of playing playables on by dt * speed. No pose is computed.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock,
        GameTime,
        UnscaledGameTime,
        Manual,
    }

    public enum PlayState
    {
        Paused,
        Playing,
    }

    internal sealed class GraphData
    {
        public string Name = "";
        public bool Valid = true;
        public bool Playing;
        public DirectorUpdateMode Mode = DirectorUpdateMode.GameTime;
        public readonly List<PlayableNode> Playables = new();
        public readonly List<OutputNode> Outputs = new();
    }

    internal sealed class PlayableNode
    {
        public GraphData Graph = null!;
        public bool Valid = true;
        public readonly List<PlayableNode?> Inputs = new();
        public readonly List<float> Weights = new();
        public double Time;
        public double Speed = 1;
        public double Duration = double.MaxValue;
        public PlayState State = PlayState.Playing;
        public AnimationClip? Clip;
        public bool FootIK = true;
        public bool PlayableIK;

        public void SetInputCount(int count)
        {
            while (Inputs.Count < count)
            {
                Inputs.Add(null);
                Weights.Add(0f);
            }
            if (Inputs.Count > count)
            {
                Inputs.RemoveRange(count, Inputs.Count - count);
                Weights.RemoveRange(count, Weights.Count - count);
            }
        }
    }

    internal sealed class OutputNode
    {
        public GraphData Graph = null!;
        public string Name = "";
        public PlayableNode? Source;
        public int SourcePort;
        public float Weight = 1f;
        public Animator? Target;
        public ushort SortingOrder = 100;
    }

    public struct PlayableHandle
    {
        internal PlayableNode? Node;

        public static PlayableHandle Null => default;

        public bool IsValid() => Node is not null && Node.Valid && Node.Graph.Valid;
    }

    public struct PlayableOutputHandle
    {
        internal OutputNode? Node;

        public static PlayableOutputHandle Null => default;

        public bool IsValid() => Node is not null && Node.Graph.Valid;
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public interface IPlayableOutput
    {
        PlayableOutputHandle GetHandle();
    }

    public struct Playable : IPlayable
    {
        private PlayableHandle _handle;

        internal Playable(PlayableHandle handle)
        {
            _handle = handle;
        }

        public static Playable Null => default;

        public PlayableHandle GetHandle() => _handle;

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
            => new(graph.CreateNode(inputCount));
    }

    public struct PlayableOutput : IPlayableOutput
    {
        private PlayableOutputHandle _handle;

        internal PlayableOutput(PlayableOutputHandle handle)
        {
            _handle = handle;
        }

        public static PlayableOutput Null => default;

        public PlayableOutputHandle GetHandle() => _handle;
    }

    public struct PlayableGraph
    {
        // Playing graphs that Frames moves on each frame.
        internal static readonly List<GraphData> s_graphs = new();

        private GraphData? _data;

        internal PlayableGraph(GraphData data)
        {
            _data = data;
        }

        public static PlayableGraph Create() => Create(null);

        public static PlayableGraph Create(string? name)
        {
            var data = new GraphData { Name = name ?? "" };
            s_graphs.Add(data);
            return new PlayableGraph { _data = data };
        }

        private GraphData Data => _data is not null && _data.Valid
            ? _data
            : throw new InvalidOperationException("The PlayableGraph is invalid. It might have been destroyed.");

        public bool IsValid() => _data is not null && _data.Valid;

        public void Destroy()
        {
            GraphData data = Data;
            data.Valid = false;
            s_graphs.Remove(data);
        }

        public void Play() => Data.Playing = true;

        public void Stop() => Data.Playing = false;

        public bool IsPlaying() => Data.Playing;

        public string GetEditorName() => Data.Name;

        public void SetTimeUpdateMode(DirectorUpdateMode value) => Data.Mode = value;

        public DirectorUpdateMode GetTimeUpdateMode() => Data.Mode;

        public int GetOutputCount() => Data.Outputs.Count;

        public int GetPlayableCount() => Data.Playables.Count;

        public void Evaluate() => Evaluate(0f);

        public void Evaluate(float deltaTime) => Advance(Data, deltaTime);

        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort)
            where U : struct, IPlayable
            where V : struct, IPlayable
        {
            PlayableNode? from = source.GetHandle().Node;
            PlayableNode? to = destination.GetHandle().Node;
            if (from is null || to is null || destinationInputPort < 0)
            {
                return false;
            }
            if (to.Inputs.Count <= destinationInputPort)
            {
                to.SetInputCount(destinationInputPort + 1);
            }
            if (to.Inputs[destinationInputPort] is not null)
            {
                return false;
            }
            to.Inputs[destinationInputPort] = from;
            return true;
        }

        public void Disconnect<U>(U input, int inputPort) where U : struct, IPlayable
        {
            PlayableNode? node = input.GetHandle().Node;
            if (node is not null && inputPort >= 0 && inputPort < node.Inputs.Count)
            {
                node.Inputs[inputPort] = null;
            }
        }

        public void DestroyPlayable<U>(U playable) where U : struct, IPlayable
        {
            PlayableNode? node = playable.GetHandle().Node;
            if (node is not null)
            {
                node.Valid = false;
                Data.Playables.Remove(node);
            }
        }

        internal PlayableHandle CreateNode(int inputCount, AnimationClip? clip = null)
        {
            var node = new PlayableNode { Graph = Data, Clip = clip };
            node.SetInputCount(inputCount);
            Data.Playables.Add(node);
            return new PlayableHandle { Node = node };
        }

        internal PlayableOutputHandle CreateOutput(string name, Animator? target)
        {
            var node = new OutputNode { Graph = Data, Name = name, Target = target };
            Data.Outputs.Add(node);
            return new PlayableOutputHandle { Node = node };
        }

        internal static void AdvancePlaying()
        {
            foreach (GraphData data in s_graphs.ToArray())
            {
                if (data.Valid && data.Playing && data.Mode != DirectorUpdateMode.Manual)
                {
                    Advance(data, data.Mode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime);
                }
            }
        }

        private static void Advance(GraphData data, float deltaTime)
        {
            foreach (PlayableNode node in data.Playables)
            {
                if (node.State == PlayState.Playing)
                {
                    node.Time += deltaTime * node.Speed;
                }
            }
        }
    }

    public static class PlayableExtensions
    {
        private static PlayableNode Node<U>(U playable) where U : struct, IPlayable
        {
            PlayableHandle handle = playable.GetHandle();
            return handle.IsValid() ? handle.Node! : throw new InvalidOperationException("This Playable is invalid.");
        }

        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().IsValid();

        public static bool IsNull<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().Node is null;

        public static void Destroy<U>(this U playable) where U : struct, IPlayable
        {
            PlayableNode node = Node(playable);
            node.Valid = false;
            node.Graph.Playables.Remove(node);
        }

        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable
            => new(Node(playable).Graph);

        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable => Node(playable).SetInputCount(value);

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => Node(playable).Inputs.Count;

        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable
            => new(new PlayableHandle { Node = Node(playable).Inputs[inputPort] });

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
            => Node(playable).Weights[inputIndex] = weight;

        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
            => Node(playable).Weights[inputIndex];

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).Time = value;

        public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable).Time;

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).Speed = value;

        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable => Node(playable).Speed;

        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable => Node(playable).Duration = value;

        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => Node(playable).Duration;

        public static void Play<U>(this U playable) where U : struct, IPlayable => Node(playable).State = PlayState.Playing;

        public static void Pause<U>(this U playable) where U : struct, IPlayable => Node(playable).State = PlayState.Paused;

        public static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable => Node(playable).State;

        // Adds an input port, connects the source to it and returns its index.
        public static int AddInput<U, V>(this U playable, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable
            where V : struct, IPlayable
        {
            PlayableNode node = Node(playable);
            int index = node.Inputs.Count;
            node.SetInputCount(index + 1);
            node.Inputs[index] = sourcePlayable.GetHandle().Node;
            node.Weights[index] = weight;
            return index;
        }
    }

    public static class PlayableOutputExtensions
    {
        private static OutputNode Node<U>(U output) where U : struct, IPlayableOutput
        {
            PlayableOutputHandle handle = output.GetHandle();
            return handle.IsValid() ? handle.Node! : throw new InvalidOperationException("This PlayableOutput is invalid.");
        }

        public static bool IsOutputValid<U>(this U output) where U : struct, IPlayableOutput => output.GetHandle().IsValid();

        public static bool IsOutputNull<U>(this U output) where U : struct, IPlayableOutput => output.GetHandle().Node is null;

        public static Playable GetSourcePlayable<U>(this U output) where U : struct, IPlayableOutput
            => new(new PlayableHandle { Node = Node(output).Source });

        public static void SetSourcePlayable<U, V>(this U output, V value)
            where U : struct, IPlayableOutput
            where V : struct, IPlayable
            => SetSourcePlayable(output, value, 0);

        public static void SetSourcePlayable<U, V>(this U output, V value, int port)
            where U : struct, IPlayableOutput
            where V : struct, IPlayable
        {
            OutputNode node = Node(output);
            node.Source = value.GetHandle().Node;
            node.SourcePort = port;
        }

        public static int GetSourceOutputPort<U>(this U output) where U : struct, IPlayableOutput => Node(output).SourcePort;

        public static void SetWeight<U>(this U output, float value) where U : struct, IPlayableOutput => Node(output).Weight = value;

        public static float GetWeight<U>(this U output) where U : struct, IPlayableOutput => Node(output).Weight;
    }
}

namespace UnityEngine.Animations
{
    public struct AnimationMixerPlayable : IPlayable
    {
        private PlayableHandle _handle;

        public static AnimationMixerPlayable Null => default;

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0, bool normalizeWeights = false)
            => new() { _handle = graph.CreateNode(inputCount) };

        public PlayableHandle GetHandle() => _handle;

        public static implicit operator Playable(AnimationMixerPlayable playable) => new(playable._handle);

        public static explicit operator AnimationMixerPlayable(Playable playable) => new() { _handle = playable.GetHandle() };
    }

    public struct AnimationClipPlayable : IPlayable
    {
        private PlayableHandle _handle;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
            => new() { _handle = graph.CreateNode(0, clip) };

        public PlayableHandle GetHandle() => _handle;

        public AnimationClip GetAnimationClip() => _handle.Node?.Clip!;

        public bool GetApplyFootIK() => _handle.Node!.FootIK;

        public void SetApplyFootIK(bool value) => _handle.Node!.FootIK = value;

        public bool GetApplyPlayableIK() => _handle.Node!.PlayableIK;

        public void SetApplyPlayableIK(bool value) => _handle.Node!.PlayableIK = value;

        public static implicit operator Playable(AnimationClipPlayable playable) => new(playable._handle);

        public static explicit operator AnimationClipPlayable(Playable playable) => new() { _handle = playable.GetHandle() };
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        private PlayableOutputHandle _handle;

        internal OutputNode? Node => _handle.Node;

        public static AnimationPlayableOutput Null => default;

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
            => new() { _handle = graph.CreateOutput(name, target) };

        public PlayableOutputHandle GetHandle() => _handle;

        public Animator GetTarget() => _handle.Node?.Target!;

        public void SetTarget(Animator value) => _handle.Node!.Target = value;

        public static implicit operator PlayableOutput(AnimationPlayableOutput output) => new(output._handle);

        public static explicit operator AnimationPlayableOutput(PlayableOutput output) => new() { _handle = output.GetHandle() };
    }
}

namespace UnityEngine.Experimental.Animations
{
    using UnityEngine.Animations;

    public static class AnimationPlayableOutputExtensions
    {
        public static ushort GetSortingOrder(this AnimationPlayableOutput output) => output.Node!.SortingOrder;

        public static void SetSortingOrder(this AnimationPlayableOutput output, ushort sortingOrder) => output.Node!.SortingOrder = sortingOrder;
    }
}
