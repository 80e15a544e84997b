// Stand-in for UnityEngine.EventSystems (EventSystem, BaseEventData, PointerEventData and the handler
// interfaces). There is no input module and no raycasting: pointer
// events reach objects only through the host's HostUI (HostUI.cs). The selection works as in Unity:
// SetSelectedGameObject sends OnDeselect to the old object and OnSelect to the new one.

using System.Collections.Generic;

namespace UnityEngine.EventSystems;

public interface IEventSystemHandler
{
}

public interface IPointerDownHandler : IEventSystemHandler
{
    void OnPointerDown(PointerEventData eventData);
}

public interface IPointerClickHandler : IEventSystemHandler
{
    void OnPointerClick(PointerEventData eventData);
}

public interface IInitializePotentialDragHandler : IEventSystemHandler
{
    void OnInitializePotentialDrag(PointerEventData eventData);
}

public interface IDragHandler : IEventSystemHandler
{
    void OnDrag(PointerEventData eventData);
}

public interface ISelectHandler : IEventSystemHandler
{
    void OnSelect(BaseEventData eventData);
}

public interface IDeselectHandler : IEventSystemHandler
{
    void OnDeselect(BaseEventData eventData);
}

public class BaseEventData
{
    public BaseEventData(EventSystem eventSystem)
    {
        this.eventSystem = eventSystem;
    }

    public EventSystem eventSystem { get; }
}

public class PointerEventData : BaseEventData
{
    public enum InputButton
    {
        Left,
        Right,
        Middle
    }

    public PointerEventData(EventSystem eventSystem) : base(eventSystem)
    {
    }

    public InputButton button { get; set; }

    /// <summary>Screen pixels, origin bottom left.</summary>
    public Vector2 position { get; set; }

    public Vector2 pressPosition { get; set; }

    /// <summary>Unity reads it from the raycast; an overlay canvas has none (null).</summary>
    public Camera pressEventCamera { get; internal set; }

    public bool useDragThreshold { get; set; } = true;
}

public class EventSystem : MonoBehaviour
{
    private static readonly List<EventSystem> Systems = new();

    private GameObject _selected;

    /// <summary>As in Unity: the first enabled event system.</summary>
    public static EventSystem current
    {
        get
        {
            // A destroyed one may not have been told to disable.
            Systems.RemoveAll(system => system == null);
            return Systems.Count > 0 ? Systems[0] : null;
        }
    }

    public GameObject currentSelectedGameObject => _selected;

    /// <summary>True while a selection change sends OnDeselect/OnSelect.</summary>
    public bool alreadySelecting { get; private set; }

    public int pixelDragThreshold { get; set; } = 10;

    public void SetSelectedGameObject(GameObject selected)
    {
        SetSelectedGameObject(selected, new BaseEventData(this));
    }

    public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
    {
        if (alreadySelecting)
        {
            // Unity refuses too, with this error.
            Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
            return;
        }

        alreadySelecting = true;
        try
        {
            if (selected == _selected) return;
            GameObject old = _selected;
            if (old != null)
                foreach (IDeselectHandler handler in HostUI.Handlers<IDeselectHandler>(old))
                    handler.OnDeselect(pointer);
            _selected = selected;
            if (selected != null)
                foreach (ISelectHandler handler in HostUI.Handlers<ISelectHandler>(selected))
                    handler.OnSelect(pointer);
        }
        finally
        {
            alreadySelecting = false;
        }
    }

    private void Awake()
    {
        // Also here, in case the frame loop runs Awake but not OnEnable on AddComponent.
        if (!Systems.Contains(this)) Systems.Add(this);
    }

    private void OnEnable()
    {
        if (!Systems.Contains(this)) Systems.Add(this);
    }

    private void OnDisable()
    {
        Systems.Remove(this);
    }
}
