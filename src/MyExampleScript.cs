/*
 * A MonoBehaviour exposing a sample int array and string with defaults.
 */
using UnityEngine;

public class MyExampleScript : MonoBehaviour
{
    public int[] intArray = new[] { 1, 2, 3, 4, 5 };
    public string myString = "myString";
}
