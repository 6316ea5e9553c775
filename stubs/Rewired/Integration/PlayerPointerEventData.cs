// Stand-in for Rewired's Rewired.Integration.UnityUI.PlayerPointerEventData (the input library is not available
// here): pointer event data that also says which pointer button made the event.
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class PlayerPointerEventData : PointerEventData
    {
        public PlayerPointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        /// <summary>The index of the pointer button (0 the first).</summary>
        public int buttonIndex { get; set; }
    }
}
