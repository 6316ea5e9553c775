// Stand-in for Rewired's Rewired.Components.PlayerMouse (the input library is not available here): a pointer owned
// by a player. While enabled and useHardwarePointerPosition is set, each Update puts it at the hardware mouse position
// (ReInput.Host.MoveMouse); otherwise it stays where it was put. Setting screenPosition to a new value raises
// ScreenPositionChangedEvent.
using System;
using UnityEngine;

namespace Rewired.Components
{
    public class PlayerMouse : MonoBehaviour
    {
        [SerializeField] private bool m_UseHardwarePointerPosition = true;
        [SerializeField] private float m_PointerSpeed = 1f;
        private Vector2 m_ScreenPosition;

        public event Action<Vector2> ScreenPositionChangedEvent;

        public bool useHardwarePointerPosition
        {
            get { return m_UseHardwarePointerPosition; }
            set { m_UseHardwarePointerPosition = value; }
        }

        public float pointerSpeed { get { return m_PointerSpeed; } set { m_PointerSpeed = value; } }

        public Vector2 screenPosition
        {
            get { return m_ScreenPosition; }
            set
            {
                if (value == m_ScreenPosition) return;
                m_ScreenPosition = value;
                Action<Vector2> handler = ScreenPositionChangedEvent;
                if (handler != null) handler(value);
            }
        }

        private void Update()
        {
            if (m_UseHardwarePointerPosition) screenPosition = ReInput.s_MouseScreenPosition;
        }
    }
}
