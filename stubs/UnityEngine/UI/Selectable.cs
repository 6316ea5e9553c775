// Stand-in for Unity's UnityEngine.UI.Selectable (engine not available here): a UI element that can be
// selected and navigated. Explicit navigation uses the neighbours set on it; automatic navigation picks the
// nearest enabled, interactable Selectable lying in that direction from this one's world position.
// Nothing is drawn, so no colour or sprite transition is shown.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour,
        IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        // Enabled selectables, the candidates of automatic navigation.
        static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField]
        Navigation m_Navigation = Navigation.defaultNavigation;

        [SerializeField]
        bool m_Interactable = true;

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public virtual bool IsInteractable() { return m_Interactable; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Selectables.Contains(this))
                s_Selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// The best Selectable in world direction dir from this one: among the enabled, interactable ones whose
        /// navigation is not None, the one with the largest (distance along dir) / (squared distance), so the
        /// nearest one most in line with dir wins. Null when none lies ahead.
        /// </summary>
        Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = 0f;

            s_Selectables.RemoveAll(s => s == null);
            foreach (Selectable candidate in s_Selectables)
            {
                if (candidate == this)
                    continue;
                if (!candidate.IsActive() || !candidate.IsInteractable() || candidate.navigation.mode == Navigation.Mode.None)
                    continue;

                Vector3 toCandidate = candidate.transform.position - from;
                float along = Vector3.Dot(dir, toCandidate);
                if (along <= 0f)
                    continue;

                float score = along / toCandidate.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }

        Selectable FindOn(Selectable explicitTarget, Vector3 localDir)
        {
            switch (m_Navigation.mode)
            {
                case Navigation.Mode.Explicit:
                    return explicitTarget;
                case Navigation.Mode.Automatic:
                    return FindSelectable(transform.rotation * localDir);
                default:
                    return null;
            }
        }

        public virtual Selectable FindSelectableOnLeft() { return FindOn(m_Navigation.selectOnLeft, Vector3.left); }

        public virtual Selectable FindSelectableOnRight() { return FindOn(m_Navigation.selectOnRight, Vector3.right); }

        public virtual Selectable FindSelectableOnUp() { return FindOn(m_Navigation.selectOnUp, Vector3.up); }

        public virtual Selectable FindSelectableOnDown() { return FindOn(m_Navigation.selectOnDown, Vector3.down); }

        /// <summary>Moves the selection of the event data's event system to the neighbour in the move direction.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right:
                    Navigate(eventData, FindSelectableOnRight());
                    break;
                case MoveDirection.Up:
                    Navigate(eventData, FindSelectableOnUp());
                    break;
                case MoveDirection.Left:
                    Navigate(eventData, FindSelectableOnLeft());
                    break;
                case MoveDirection.Down:
                    Navigate(eventData, FindSelectableOnDown());
                    break;
            }
        }

        void Navigate(AxisEventData eventData, Selectable target)
        {
            if (target != null && target.IsActive())
                eventData.selectedObject = target.gameObject;
        }

        /// <summary>Selects this object in the current event system, unless that one is already selecting.</summary>
        public virtual void Select()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting)
                return;
            eventSystem.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }

        public virtual void OnDeselect(BaseEventData eventData) { }

        /// <summary>A left press on an interactable, navigable element selects it in the current event system.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData) { }

        public virtual void OnPointerEnter(PointerEventData eventData) { }

        public virtual void OnPointerExit(PointerEventData eventData) { }
    }
}
