// Stand-in for Unity's UnityEngine.UI.Navigation (engine not available here): how a Selectable finds its
// neighbours: none, by position (Automatic), or the four Selectables set on it (Explicit).
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        /// <summary>Unity's numbering (a default struct is None; a new Selectable starts Automatic).</summary>
        public enum Mode
        {
            None = 0,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] Mode m_Mode;
        [SerializeField] Selectable m_SelectOnUp;
        [SerializeField] Selectable m_SelectOnDown;
        [SerializeField] Selectable m_SelectOnLeft;
        [SerializeField] Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }

        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }

        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }

        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }

        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }

        internal static Navigation defaultNavigation
        {
            get { return new Navigation { m_Mode = Mode.Automatic }; }
        }
    }
}
