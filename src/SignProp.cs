/*
 * Sets a player's emote props when an emote starts or ends: the sign board and back renderers with
 * a pooled drawing canvas, the legs view, and the arms target. OnStarted sets every prop to match
 * the new emote and hides whatever the previous emote showed, so switching emotes needs no OnEnded
 * call.
 */
namespace MuchBetterEmotes {
    // Shows the held sign for emotes 10 and 1010 and the legs view for
    // emote 9; the arms target is freed while either is out.
    internal static class SignProp {
        public static void OnStarted(GameNetcodeStuff.PlayerControllerB player, int emote) {
            bool sign = emote == 10 || emote == 1010;
            bool legs = emote == 9;
            if (sign)
                Show(player);
            else
                Hide(player);
            if (legs)
                LegsView.Show(player);
            else
                LegsView.Hide(player);
            if (sign || legs) {
                ArmsTarget.Free(player);
                return;
            }
            ArmsTarget.Restore(player);
        }

        public static void OnEnded(GameNetcodeStuff.PlayerControllerB player) {
            Hide(player);
            LegsView.Hide(player);
            ArmsTarget.Restore(player);
        }

        public static void Show(GameNetcodeStuff.PlayerControllerB player) {
            SetRenderers(player, true);
            SignCanvases.Take(player);
        }

        public static void Hide(GameNetcodeStuff.PlayerControllerB player) {
            // The canvas goes back before the renderers turn off, and Return also puts the shared
            // sign material back on the board.
            SignCanvases.Return(player);
            SetRenderers(player, false);
        }

        static void SetRenderers(GameNetcodeStuff.PlayerControllerB player, bool on) {
            EmoteRig rig = EmoteRig.Of(player);
            if (rig == null)
                return;
            if (rig.Board != null)
                rig.Board.enabled = on;
            if (rig.Back != null)
                rig.Back.enabled = on;
        }
    }
}
