/*
 * Moves this object's transform to a given sibling index when called.
 */
using UnityEngine;

public class ChangeSiblingIndex : MonoBehaviour
{
    public void SetSiblingIndex(int index)
    {
        transform.SetSiblingIndex(index);
    }
}
