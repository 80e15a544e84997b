// Stand-in for UnityEngine's Transform and RectTransform: the hierarchy
// (parent, children, sibling order, Find) and a plain TRS pose; a RectTransform adds the UI size.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform? _parent;
    internal readonly List<Transform> _children = new();

    public Vector3 localPosition { get; set; }

    public Quaternion localRotation { get; set; } = Quaternion.identity;

    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent
    {
        get => _parent!;
        set => SetParent(value, true);
    }

    public int childCount => _children.Count;

    public Vector3 position
    {
        get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
        set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent is null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    /// <summary>
    /// Multiplies local scales axis by axis and ignores rotation. Unity takes lossyScale from the
    /// world matrix, so under a rotated, non-uniformly scaled parent the two differ.
    /// </summary>
    public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

    public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        Vector3 local = Quaternion.Inverse(rotation) * (point - position);
        Vector3 s = lossyScale;
        return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
    }

    private static float Div(float a, float b) => b == 0f ? 0f : a / b;

    public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
    {
        this.localPosition = localPosition;
        this.localRotation = localRotation;
    }

    public void SetParent(Transform parent) => SetParent(parent, true);

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        if (parent is not null && parent._destroyed)
        {
            parent = null!;
        }
        for (Transform? t = parent; t is not null; t = t._parent)
        {
            if (t == this)
            {
                Debug.LogError("Can't make a transform a child of itself or of its own children.");
                return;
            }
        }
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        Vector3 worldScale = lossyScale;
        Detach();
        _parent = parent;
        parent?._children.Add(this);
        if (worldPositionStays)
        {
            position = worldPosition;
            rotation = worldRotation;
            Vector3 ps = parent is null ? Vector3.one : parent.lossyScale;
            localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
        }
        // A child of a live object is live; activation may change with the new parent.
        if (parent is not null && parent.gameObject._live != gameObject._live)
        {
            gameObject.SetLive(parent.gameObject._live);
        }
        gameObject.Refresh();
    }

    internal void Detach()
    {
        _parent?._children.Remove(this);
        _parent = null;
    }

    public Transform GetChild(int index)
    {
        if (index < 0 || index >= _children.Count)
        {
            throw new UnityException("Transform child out of bounds");
        }
        return _children[index];
    }

    // Looks a path of child names up ("a/b"); inactive children are found too, as in Unity.
    public Transform Find(string n)
    {
        Transform? current = this;
        foreach (string part in n.Split('/'))
        {
            if (part.Length == 0)
            {
                continue;
            }
            Transform? next = null;
            foreach (Transform child in current._children)
            {
                if (child.gameObject.name == part)
                {
                    next = child;
                    break;
                }
            }
            if (next is null)
            {
                return null!;
            }
            current = next;
        }
        return current;
    }

    /// <summary>
    /// A root transform keeps its place here, while Unity's SetSiblingIndex also reorders root
    /// objects within the scene.
    /// </summary>
    public void SetSiblingIndex(int index)
    {
        if (_parent is null)
        {
            return;
        }
        List<Transform> siblings = _parent._children;
        siblings.Remove(this);
        siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
    }

    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    /// <summary>
    /// Enumerates a copy of the child list, so reparenting inside a foreach doesn't disturb it;
    /// Unity's enumerator reads the live children by index.
    /// </summary>
    public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

    internal virtual void CopyPose(Transform from)
    {
        localPosition = from.localPosition;
        localRotation = from.localRotation;
        localScale = from.localScale;
    }
}

public sealed class RectTransform : Transform
{
    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

    // In this stand-in the anchored position is the local position's x and y.
    public Vector2 anchoredPosition
    {
        get => new Vector2(localPosition.x, localPosition.y);
        set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }

    // The size follows the parent's rect between the anchors, plus sizeDelta (as in Unity).
    public Rect rect
    {
        get
        {
            Vector2 size = sizeDelta;
            if (_parent is RectTransform parentRect)
            {
                Vector2 span = anchorMax - anchorMin;
                Vector2 parentSize = parentRect.rect.size;
                size = new Vector2(parentSize.x * span.x + size.x, parentSize.y * span.y + size.y);
            }
            return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }
    }

    internal override void CopyPose(Transform from)
    {
        base.CopyPose(from);
        if (from is RectTransform r)
        {
            sizeDelta = r.sizeDelta;
            anchorMin = r.anchorMin;
            anchorMax = r.anchorMax;
            pivot = r.pivot;
        }
    }
}
