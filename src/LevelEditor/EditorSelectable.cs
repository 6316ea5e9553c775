/*
 * Base Selectable for the level editor whose CursorTargetRectTrasnform returns the assigned
 * m_CursorTargetRectTransform and falls back to the object's own RectTransform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LevelEditor
{

    public class EditorSelectable : Selectable
    {
        [Header("EditorSelectable")]
        [SerializeField] protected RectTransform m_CursorTargetRectTransform;

        public RectTransform CursorTargetRectTrasnform
        {
            get
            {
                if (m_CursorTargetRectTransform != null)
                {
                    return m_CursorTargetRectTransform;
                }
                return transform as RectTransform;
            }
        }
    }

}
