// Stand-in for Rewired's Rewired.InputManager (the input library is not available here): the scene component that
// hosts Rewired. Its editor data (players, actions, maps) and the devices are given by the host's part
// (ReInput.Host), so the component itself carries nothing.
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
    }
}
