// Stand-in for Unity's UnityEngine.EventSystems.BaseRaycaster (engine not available here): the base of the
// components that find what a pointer is over; nothing is drawn here, so it only carries its enabled state.
namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}
