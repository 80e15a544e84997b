// Stand-in for UnityEngine.UI's Selectable and Button. As in Unity:
// a press selects an interactable selectable in the EventSystem, turning one off while it is
// selected clears the selection, and a button's click invokes onClick when it is active and
// interactable.

using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Selectable : MonoBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
{
    private bool _interactable = true;

    public bool interactable
    {
        get => _interactable;
        set
        {
            if (_interactable == value) return;
            _interactable = value;
            EventSystem system = EventSystem.current;
            if (!value && system != null && system.currentSelectedGameObject == gameObject)
                system.SetSelectedGameObject(null);
        }
    }

    public virtual bool IsInteractable()
    {
        return _interactable;
    }

    public bool IsActive()
    {
        return enabled && gameObject.activeInHierarchy;
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left) return;
        EventSystem system = EventSystem.current;
        if (IsInteractable() && system != null)
            system.SetSelectedGameObject(gameObject, eventData);
    }

    public virtual void OnSelect(BaseEventData eventData)
    {
    }

    public virtual void OnDeselect(BaseEventData eventData)
    {
    }
}

public class Button : Selectable, IPointerClickHandler
{
    public class ButtonClickedEvent : UnityEvent
    {
    }

    public ButtonClickedEvent onClick { get; set; } = new();

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left) return;
        if (!IsActive() || !IsInteractable()) return;
        onClick.Invoke();
    }
}
