/*
 * Sets a label to a localized string and plays an elastic horizontal scale-in on it. Each call
 * aborts any running tween first, so only one animation drives the scale, and the field is cleared
 * when the tween terminates.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchMenuNotification : MonoBehaviour
{
	[SerializeField]
	private Text m_ExplainText;

	private TweenManager.Tweener m_ShowExplainTextTwner;

	public void ShowExplainText(string textKey)
	{
		m_ExplainText.text = LocalizationManager.GetText(textKey, "", null);

		if(m_ShowExplainTextTwner != null)
		{
			m_ShowExplainTextTwner.Abort();
			m_ShowExplainTextTwner = null;
		}
		m_ShowExplainTextTwner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutElastic, 1.25f, progress => 
		{
			m_ExplainText.transform.localScale = new Vector3(progress, 1f, 1f);
		});
		m_ShowExplainTextTwner.OnTerminateCallback += () => 
		{
			m_ShowExplainTextTwner = null;
		};
	}
}
