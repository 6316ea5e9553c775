// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (engine not available here): the base of the UI
// components; its messages are virtual so UI subclasses override them, and the engine stand-in calls them by name.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }

        protected virtual void OnEnable() { }

        protected virtual void Start() { }

        protected virtual void OnDisable() { }

        protected virtual void OnDestroy() { }

        /// <summary>True while the component is enabled on an active GameObject.</summary>
        public virtual bool IsActive() { return isActiveAndEnabled; }

        protected virtual void OnTransformParentChanged() { }

        protected virtual void OnCanvasGroupChanged() { }
    }
}
