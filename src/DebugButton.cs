using UnityEngine;

/// <summary>
/// Pressing Z forces selection onto obj in the given player event system, for testing navigation.
/// </summary>
public class DebugButton : MonoBehaviour
{
  public GameObject obj;
  public PlayerEventSystem evt;

  // Start is called before the first frame update
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {
    if (Input.GetKeyDown(KeyCode.Z))
    {
      evt.SetSelectedGameObject(obj);
    }
  }
}
