/*
 * Shows the m_TextTable entry chosen by an integer value in a Text, and treats that entry as a
 * LocalizationManager key when m_IsLocalized is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChangeTextOnValueChanged : MonoBehaviour
{
    [SerializeField]
    private Text m_Text;

    [SerializeField]
    private bool m_IsLocalized;

    [SerializeField]
    private List<string> m_TextTable;
    public List<string> TextTable { get { return m_TextTable; } set { m_TextTable = value; } }

    public void OnValueChanged(int value)
    {
        m_Text.text = m_IsLocalized == true? LocalizationManager.GetText(m_TextTable[value]) : m_TextTable[value];
    }
}
