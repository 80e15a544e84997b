// Host side of the UI stand-ins (no Unity counterpart): what a player's mouse and keyboard would do
// to the UI, for the example and the tests. Unity's input module and raycasts are not stood in for;
// the host names the object instead. Each event goes, as in Unity's ExecuteEvents.ExecuteHierarchy,
// to the first object from the target up that has an active, enabled handler.
//
//   HostUI.Click(GameObject target)                        a left click: press (selection moves as in
//                                                          Unity), then IPointerClickHandler (Button
//                                                          onClick; an input field takes focus at the
//                                                          next LateUpdate)
//   HostUI.PointerDown(GameObject target, Vector2 screen)  a left press at a screen point:
//                                                          IPointerDownHandler, then
//                                                          IInitializePotentialDragHandler on the
//                                                          drag handler (DragArea)
//   HostUI.Drag(Vector2 screen)                            moves that press: IDragHandler once past
//                                                          EventSystem.pixelDragThreshold (at once
//                                                          when useDragThreshold was turned off)
//   HostUI.Type(string characters)                         into the focused TMP_InputField: '\n' or
//                                                          '\r' Enter, '\u001b' Escape, '\b'
//                                                          Backspace, other characters typed
//   HostUI.ScreenPoint(RectTransform rect, Vector2 normalized)   the screen point at (0..1, 0..1)
//                                                          of a rect, for PointerDown and Drag

using System.Collections.Generic;
using TMPro;

namespace UnityEngine.EventSystems;

public static class HostUI
{
    private static PointerEventData _press;
    private static GameObject _dragTarget;
    private static bool _dragging;

    /// <summary>False when the target is inactive or nothing up from it takes a click.</summary>
    public static bool Click(GameObject target)
    {
        if (target == null || !target.activeInHierarchy) return false;
        PointerEventData data = Press(target, Centre(target));
        _press = null;
        GameObject clicked = Find<IPointerClickHandler>(target);
        if (clicked == null) return false;
        foreach (IPointerClickHandler handler in Handlers<IPointerClickHandler>(clicked))
            handler.OnPointerClick(data);
        return true;
    }

    /// <summary>False when the target is inactive or nothing up from it takes a press or a drag.</summary>
    public static bool PointerDown(GameObject target, Vector2 screen)
    {
        if (target == null || !target.activeInHierarchy) return false;
        PointerEventData data = Press(target, screen);
        bool pressed = Find<IPointerDownHandler>(target) != null;
        _press = data;
        _dragging = false;
        _dragTarget = Find<IDragHandler>(target);
        if (_dragTarget != null)
            foreach (IInitializePotentialDragHandler handler in Handlers<IInitializePotentialDragHandler>(_dragTarget))
                handler.OnInitializePotentialDrag(data);
        return pressed || _dragTarget != null;
    }

    /// <summary>False when no press from PointerDown is held, or its object doesn't take drags.</summary>
    public static bool Drag(Vector2 screen)
    {
        if (_press == null || _dragTarget == null || !_dragTarget.activeInHierarchy) return false;
        _press.position = screen;
        if (!_dragging)
        {
            EventSystem system = EventSystem.current;
            float threshold = system != null ? system.pixelDragThreshold : 10f;
            _dragging = !_press.useDragThreshold || (screen - _press.pressPosition).sqrMagnitude >= threshold * threshold;
            if (!_dragging) return true;
        }
        foreach (IDragHandler handler in Handlers<IDragHandler>(_dragTarget))
            handler.OnDrag(_press);
        return true;
    }

    /// <summary>False when no input field has the focus.</summary>
    public static bool Type(string characters)
    {
        EventSystem system = EventSystem.current;
        GameObject selected = system != null ? system.currentSelectedGameObject : null;
        TMP_InputField field = selected != null ? selected.GetComponent<TMP_InputField>() : null;
        if (field == null || !field.isFocused) return false;
        foreach (char key in characters)
            field.KeyIn(key);
        return true;
    }

    public static Vector2 ScreenPoint(RectTransform rect, Vector2 normalized)
    {
        RectTransformUtility.ToScreen(rect, out Vector2 offset, out Vector2 scale);
        Vector2 local = Rect.NormalizedToPoint(rect.rect, normalized);
        return new Vector2(offset.x + scale.x * local.x, offset.y + scale.y * local.y);
    }

    /// <summary>The components of one object that take T and are active and enabled, as ExecuteEvents sends to.</summary>
    internal static List<T> Handlers<T>(GameObject target) where T : class
    {
        var handlers = new List<T>();
        foreach (Component component in target.GetComponents<Component>())
        {
            if (component is not T handler) continue;
            if (component is Behaviour behaviour && !(behaviour.enabled && target.activeInHierarchy)) continue;
            handlers.Add(handler);
        }
        return handlers;
    }

    private static GameObject Find<T>(GameObject target) where T : class
    {
        for (Transform node = target.transform; node != null; node = node.parent)
            if (Handlers<T>(node.gameObject).Count > 0) return node.gameObject;
        return null;
    }

    /// <summary>
    /// A left press, as Unity's input module makes it: the selection is cleared when the press
    /// lands outside the selected object, then IPointerDownHandler (a Selectable selects itself).
    /// </summary>
    private static PointerEventData Press(GameObject target, Vector2 screen)
    {
        EventSystem system = EventSystem.current;
        var data = new PointerEventData(system)
        {
            button = PointerEventData.InputButton.Left,
            position = screen,
            pressPosition = screen
        };
        if (system != null && system.currentSelectedGameObject != Find<ISelectHandler>(target))
            system.SetSelectedGameObject(null, data);
        GameObject pressed = Find<IPointerDownHandler>(target);
        if (pressed != null)
            foreach (IPointerDownHandler handler in Handlers<IPointerDownHandler>(pressed))
                handler.OnPointerDown(data);
        return data;
    }

    private static Vector2 Centre(GameObject target)
    {
        return target.transform is RectTransform rect ? ScreenPoint(rect, new Vector2(0.5f, 0.5f)) : Vector2.zero;
    }
}
