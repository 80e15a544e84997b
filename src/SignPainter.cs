/*
 * Puts one component under the round's transform whose LateUpdate calls SignCanvases.Paint each
 * frame. When it is destroyed along with the round, it clears Current and destroys all pooled
 * canvases.
 */
using UnityEngine;

namespace MuchBetterEmotes {
    // Paints the sign canvases once per frame while the round exists.
    internal sealed class SignPainter : MonoBehaviour {
        public static SignPainter Current { get; private set; }

        public static void Create(StartOfRound round) {
            if (Current != null)
                return;
            var go = new GameObject("SignPainter");
            go.transform.SetParent(round.transform, false);
            Current = go.AddComponent<SignPainter>();
        }

        void LateUpdate() {
            SignCanvases.Paint();
        }

        void OnDestroy() {
            if (Current != this)
                return;
            Current = null;
            SignCanvases.DestroyAll();
        }
    }
}
