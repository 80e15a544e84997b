// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, TMP_FontAsset, TMP_InputField; it can't be
// had here). Texts only hold their string and font. The input field keeps TMP's rules:
// ActivateInputField selects the field and takes focus at the next LateUpdate; typed characters
// (HostUI.Type) pass onValidateInput ('\0' drops one) and then fire onValueChanged; Enter, Escape
// (restores the text from before the edit), losing the selection, turning off interactable or
// disabling the object end the edit through DeactivateInputField, which fires onEndEdit.

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro;

public class TMP_FontAsset : Object
{
}

public abstract class TMP_Text : Graphic
{
    public virtual string text { get; set; } = string.Empty;

    public virtual TMP_FontAsset font { get; set; }
}

public class TextMeshProUGUI : TMP_Text
{
}

public class TMP_InputField : Selectable, IPointerClickHandler
{
    public delegate char OnValidateInput(string text, int charIndex, char addedChar);

    public class OnChangeEvent : UnityEvent<string>
    {
    }

    public class SubmitEvent : UnityEvent<string>
    {
    }

    private string _text = string.Empty;
    private string _original = string.Empty;
    private bool _focused;
    private bool _activateNext;

    public OnValidateInput onValidateInput { get; set; }

    public OnChangeEvent onValueChanged { get; set; } = new();

    public SubmitEvent onEndEdit { get; set; } = new();

    /// <summary>Setting it fires onValueChanged when the text changes.</summary>
    public string text
    {
        get => _text;
        set
        {
            value ??= string.Empty;
            if (_text == value) return;
            _text = value;
            onValueChanged.Invoke(_text);
        }
    }

    public bool isFocused => _focused;

    public void SetTextWithoutNotify(string input)
    {
        _text = input ?? string.Empty;
    }

    /// <summary>As in TMP, focus comes at the next LateUpdate, and only to an active, interactable field.</summary>
    public void ActivateInputField()
    {
        if (!IsActive() || !IsInteractable()) return;
        _activateNext = true;
    }

    /// <summary>clearSelection is about TMP's highlighted text, which isn't kept here.</summary>
    public void DeactivateInputField(bool clearSelection = false)
    {
        if (!_focused) return;
        _focused = false;
        onEndEdit.Invoke(_text);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left) return;
        ActivateInputField();
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        ActivateInputField();
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        DeactivateInputField();
        base.OnDeselect(eventData);
    }

    /// <summary>One typed character (host side): Enter ('\n' or '\r'), Escape ('\u001b'), Backspace ('\b') or text.</summary>
    internal void KeyIn(char key)
    {
        if (!_focused) return;
        switch (key)
        {
            case '\n':
            case '\r':
                DeactivateInputField();
                return;
            case '\u001b':
                text = _original;
                DeactivateInputField();
                return;
            case '\b':
                if (_text.Length > 0) text = _text.Substring(0, _text.Length - 1);
                return;
        }
        // Typed at the end, where the caret is after activation.
        if (onValidateInput != null) key = onValidateInput(_text, _text.Length, key);
        if (key == '\0') return;
        text = _text + key;
    }

    private void LateUpdate()
    {
        if (!_activateNext) return;
        if (!_focused) ActivateNow();
        _activateNext = false;
    }

    private void ActivateNow()
    {
        // The selection moves to the field first (OnSelect asks for focus again; LateUpdate drops that).
        EventSystem system = EventSystem.current;
        if (system == null || !IsInteractable()) return;
        if (system.currentSelectedGameObject != gameObject) system.SetSelectedGameObject(gameObject);
        _focused = true;
        _original = _text;
    }

    private void OnDisable()
    {
        _activateNext = false;
        DeactivateInputField();
    }
}
