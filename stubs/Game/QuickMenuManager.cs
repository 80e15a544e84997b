// Stand-in for the game's QuickMenuManager: the pause menu's
// open flag, which also blocks the game's other input.

using System.Runtime.CompilerServices;
using UnityEngine;

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenQuickMenu()
    {
        isMenuOpen = true;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void CloseQuickMenu()
    {
        isMenuOpen = false;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}
