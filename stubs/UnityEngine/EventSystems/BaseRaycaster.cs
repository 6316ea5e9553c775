// Stand-in for Unity's UnityEngine.EventSystems.BaseRaycaster and RaycastResult (engine not available here):
// nothing is drawn, so a raycaster finds no hits by itself; a result is what an input module fills in.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        public BaseRaycaster module;

        public float distance;

        public Vector2 screenPosition;

        public bool isValid { get { return module != null && gameObject != null; } }

        public void Clear()
        {
            gameObject = null;
            module = null;
            distance = 0f;
            screenPosition = Vector2.zero;
        }
    }
}
