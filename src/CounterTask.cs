using UnityEngine;

/// <summary>
/// Holds only the empty Unity lifecycle methods.
/// </summary>
public class CounterTask : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
