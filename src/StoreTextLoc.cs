/*
 * Sets its Text once, in Start, to the localized string for m_Key; a later language change does
 * not update it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class StoreTextLoc : MonoBehaviour
{
    [SerializeField]
    private string m_Key;

    private Text m_Text;

    // Use this for initialization
    private void Start()
    {
        m_Text = gameObject.GetComponent<Text>();
        m_Text.text = LocalizationManager.GetText(m_Key);
    }
}
