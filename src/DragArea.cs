/*
 * Reports left-button presses and drags on a UI rectangle as positions normalized to 0 to 1. It
 * flags the press that starts each drag and sends everything to whoever set Changed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MuchBetterEmotes
{
    internal sealed class DragArea : MonoBehaviour, IPointerDownHandler, IDragHandler, IInitializePotentialDragHandler
    {
        private RectTransform _rect;

        public Action<Vector2, bool> Changed;

        /// <summary>
        /// Without this, OnDrag waits until the pointer has moved past the drag threshold.
        /// </summary>
        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // A slow start must not cost precision.
            eventData.useDragThreshold = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Report(eventData, true);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Report(eventData, false);
        }

        private void Report(PointerEventData eventData, bool press)
        {
            if (Changed == null || eventData.button != PointerEventData.InputButton.Left) return;
            _rect ??= (RectTransform)transform;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _rect, eventData.position, eventData.pressEventCamera, out Vector2 point)) return;
            // PointToNormalized clamps to 0 to 1, so a drag past the edge reports the edge.
            Changed.Invoke(Rect.PointToNormalized(_rect.rect, point), press);
        }
    }
}
