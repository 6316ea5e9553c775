/*
 * An EditorSelectable that raises OnExecute on each pointer click; the event starts with an empty
 * handler, so invoking it with no subscribers is fine.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LevelEditor
{

    public class EditorSelectableButton : EditorSelectable, IPointerClickHandler
    {
        // Events
        public event Action OnExecute = () => { };

        public void OnPointerClick(PointerEventData eventData)
        {
            OnExecute();
        }
    }

}
