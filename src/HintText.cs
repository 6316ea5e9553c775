/*
 * Shows one entry from a serialized list of text options on the attached Text. ChangeText looks
 * the option up by index, localizes its string, applies its colour and drives the Animator's
 * "active" and "type" parameters. SetText rewrites an option's key before it is shown.
 * CurrentIndex remembers the last option shown, so switching between two options that share an
 * animation restarts that animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HintText : MonoBehaviour {
	public enum HintTextType { CustomMatch_NeedMorePlayers, CustomMatch_CanMoveToNextPage, RoundMatch_Begin }
	[SerializeField]
	private List<TextOption> textOptionList;
	[SerializeField]
	private Image m_Image;
	public int CurrentIndex = -1;
	private Text m_Text;
	private Animator m_Animator;
	[Serializable]
	private class TextOption
	{
		public string text;
		public Color color;
		public Anim anim;
		public Sprite sprite;
	}
	
	[Serializable]
	private enum Anim
	{
		highlight,
		stay,
		zoomin,
		zoomout,
        disactive
	}
	
	void Awake()
	{
		m_Text = GetComponent<Text>();
		m_Animator = GetComponent<Animator>();
	}
	
	public void ChangeText(int index)
	{
		m_Text.text = LocalizationManager.GetText(textOptionList[index].text);
		m_Text.color = textOptionList[index].color;
		if(textOptionList[index].anim != Anim.disactive)
		{
			m_Animator.SetBool("active",true);
			// The Anim member's declaration position is the integer sent as "type", so reordering
			// the enum changes which animator state plays.
			m_Animator.SetInteger("type",(int)textOptionList[index].anim);
			//not first time
			if(CurrentIndex != -1 && CurrentIndex != index)
			{
				//if last text anim is same as current anim
				if(textOptionList[CurrentIndex].anim == textOptionList[index].anim)
				{
					m_Animator.ForceStateNormalizedTime(0);
				}
			}
		}
		else
		{
			m_Animator.SetBool("active",false);
		}
		CurrentIndex = index;
	}

	public void SetText(string text, int index) {
		textOptionList[index].text = text;
	}
}
