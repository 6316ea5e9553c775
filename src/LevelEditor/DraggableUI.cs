/*
 * Lets a UI panel be dragged with the pointer and can keep it inside the screen. OnBeginDrag
 * records the pointer position. Each OnDrag moves the anchored position by how far the pointer
 * moved since the last event, then stores the new position for the next one. Positions are shifted
 * down by the screen height, so the top-left screen corner is (0,0) and y runs negative downward,
 * matching the bounds in adjustmentWithinBound.
 */
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LevelEditor
{

    public class DraggableUI : MonoBehaviour, IDragHandler, IBeginDragHandler
    {
        [SerializeField] private bool m_IsBoundByScreenSize = true;

        private Canvas m_Canvas;

        // Internal use
        private Vector2 m_BeginDragPos;

        private void Awake()
        {
            m_Canvas = transform.root.GetComponentInChildren<Canvas>();
        }

        public void OnDrag(PointerEventData eventData)
        {
            var rectTrans = transform as RectTransform;

            var cur = eventData.position - new Vector2(0, Screen.height);
            rectTrans.anchoredPosition += cur - m_BeginDragPos;

            // min is the rect's lower-left corner, found by adding the rect's pivot-relative
            // offset to the anchored position; max adds sizeDelta to it.
            var min = rectTrans.anchoredPosition + rectTrans.rect.position;
            var max = min + rectTrans.sizeDelta;
            if (m_IsBoundByScreenSize)
            {
                rectTrans.anchoredPosition += adjustmentWithinBound(min, max);
            }

            m_BeginDragPos = cur;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            m_BeginDragPos = eventData.position - new Vector2(0, Screen.height);
        }

        /// <summary>
        /// Bounds run from (0, -Screen.height) to (Screen.width, 0). On a 1920-wide screen, min.x =
        /// -30 gives x = 30 and max.x = 2000 gives x = -80. Each axis corrects only one side, and
        /// the left or bottom side wins.
        /// </summary>
        private Vector2 adjustmentWithinBound(Vector2 min, Vector2 max)
        {
            var min_bound = Vector2.zero - new Vector2(0, Screen.height);
            var max_bound = Vector2.zero + new Vector2(Screen.width, 0);

            float x = 0, y = 0;
            if (min.x < min_bound.x)
            {
                x = min_bound.x - min.x;
            }
            else if (max.x > max_bound.x)
            {
                x = max_bound.x - max.x;
            }

            if (min.y < min_bound.y)
            {
                y = min_bound.y - min.y;
            }
            else if (max.y > max_bound.y)
            {
                y = max_bound.y - max.y;
            }

            return new Vector2(x, y);
        }
    }

}
