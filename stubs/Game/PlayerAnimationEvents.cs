// Stand-in for the game's PlayerAnimationEvents: the events of a
// player's body animator. The game plays a footstep sound; the stand-in counts them.

using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public class PlayerAnimationEvents : MonoBehaviour
{
    public PlayerControllerB thisPlayerController;

    /// <summary>Stand-in only: footsteps heard so far.</summary>
    public int footsteps;

    // The owner's own steps (sent to the others by the game).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayFootstepServer()
    {
        if (thisPlayerController.IsOwner && CanStep())
        {
            footsteps++;
        }
    }

    // Another player's steps as this machine animates them.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayFootstepLocal()
    {
        if (!thisPlayerController.IsOwner && CanStep())
        {
            footsteps++;
        }
    }

    private bool CanStep()
    {
        return thisPlayerController.isPlayerControlled
            && !thisPlayerController.isClimbingLadder
            && !thisPlayerController.inSpecialInteractAnimation;
    }
}
