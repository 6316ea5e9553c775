/*
 * Palette entry in the level editor that shows a grid sprite and carries the GridPaletteItem it
 * stands for. Init sets both the item and its sprite, while AssignGridPaletteItem replaces only
 * the item and leaves the image as it is. Pointer clicks are passed on through OnClickCallback
 * together with this instance, but only when the event data is a Rewired PlayerPointerEventData.
 */
using Rewired.Integration.UnityUI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LevelEditor
{

    public class GridPaletteItemUI : EditorSelectable, IPointerClickHandler
    {
        [Serializable]
        private struct GridSpriteSet
        {
            [GridTypeAttribute]
            public string Type;
            public Sprite Sprite;
        }

        [Header("GridPaletteItemUI")]
        [SerializeField] private Image m_GridImage;

        public Image GridImage { get { return m_GridImage; } }

        private GridPaletteItem m_Item;
        public GridPaletteItem Item { get { return m_Item; } }

        // Event
        public event Action<PlayerPointerEventData, GridPaletteItemUI> OnClickCallback = (a, b) => { };

        public void Init(GridPaletteItem item, Sprite sprite)
        {
            m_Item = item;
            m_GridImage.sprite = sprite;
        }

        public void AssignGridPaletteItem(GridPaletteItem newItem)
        {
            m_Item = newItem;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks that arrive with any other event data type are dropped without a callback.
            var playerEventData = eventData as PlayerPointerEventData;
            if (playerEventData != null)
            {
                OnClickCallback(playerEventData, this);
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
        }
    }

}
