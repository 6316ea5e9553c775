/*
 * Holds the picture and name text for one showdown candidate.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowdownCandidateUI : MonoBehaviour
{
    public RawImage PlayerImage;
    public Text PlayerName;
}
