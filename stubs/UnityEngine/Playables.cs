// Stand-in for UnityEngine.Playables, UnityEngine.Animations and the sorting-order extension of
// UnityEngine.Experimental.Animations: plain holders of what the plug-in sets. No pose is computed.
using UnityEngine.Animations;

namespace UnityEngine.Playables
{
    internal sealed class GraphData
    {
        public string Name = "";
        public bool Valid = true;
        public bool Playing;
    }

    internal sealed class PlayableNode
    {
        public AnimationClip? Clip;
        public PlayableNode?[] Inputs = System.Array.Empty<PlayableNode?>();
        public float[] Weights = System.Array.Empty<float>();
        public double Time;
    }

    internal sealed class OutputNode
    {
        public string Name = "";
        public Animator? Target;
        public PlayableNode? Source;
        public float Weight = 1f;
        public ushort SortingOrder = 100;
    }

    public struct PlayableGraph
    {
        private GraphData? _data;

        public static PlayableGraph Create(string name) => new() { _data = new GraphData { Name = name } };

        // False for a default (never created) graph and after Destroy.
        public bool IsValid() => _data is not null && _data.Valid;

        public void Destroy() => _data!.Valid = false;

        public void Play() => _data!.Playing = true;

        /// <summary>
        /// sourceOutputPort is ignored, no types are checked and the result is always true, while
        /// Unity's Connect returns false when a connection can't be made.
        /// </summary>
        public bool Connect(AnimationClipPlayable source, int sourceOutputPort, AnimationMixerPlayable destination, int destinationInputPort)
        {
            destination.Node!.Inputs[destinationInputPort] = source.Node;
            return true;
        }
    }

    public static class PlayableExtensions
    {
        public static void SetTime(this AnimationClipPlayable playable, double value) => playable.Node!.Time = value;

        public static void SetInputWeight(this AnimationMixerPlayable playable, int inputIndex, float weight)
            => playable.Node!.Weights[inputIndex] = weight;
    }

    public static class PlayableOutputExtensions
    {
        public static void SetSourcePlayable(this AnimationPlayableOutput output, AnimationMixerPlayable value)
            => output.Node!.Source = value.Node;

        public static void SetWeight(this AnimationPlayableOutput output, float value) => output.Node!.Weight = value;
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationMixerPlayable
    {
        internal PlayableNode? Node;

        /// <summary>
        /// The graph argument is ignored here, so the node belongs to no graph and Destroy leaves
        /// it untouched; in Unity the playable is created inside that graph.
        /// </summary>
        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0)
            => new() { Node = new PlayableNode { Inputs = new PlayableNode?[inputCount], Weights = new float[inputCount] } };
    }

    public struct AnimationClipPlayable
    {
        internal PlayableNode? Node;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
            => new() { Node = new PlayableNode { Clip = clip } };
    }

    public struct AnimationPlayableOutput
    {
        internal OutputNode? Node;

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
            => new() { Node = new OutputNode { Name = name, Target = target } };
    }
}

namespace UnityEngine.Experimental.Animations
{
    public static class AnimationPlayableOutputExtensions
    {
        public static void SetSortingOrder(this AnimationPlayableOutput output, ushort sortingOrder) => output.Node!.SortingOrder = sortingOrder;
    }
}
