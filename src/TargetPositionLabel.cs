/*
 * On the first OnTouched call, plays a one-shot animation that lowers a cube's shader height while
 * a quad, hidden in Awake, appears, grows and fades; later calls do nothing because triggered
 * stays set.
 */
using UnityEngine;
using System.Collections;

public class TargetPositionLabel : MonoBehaviour 
{
	[SerializeField]
	private Transform child;
	[SerializeField]
	private Transform quad;

	private Renderer cubeRenderer;
	private Renderer quadRenderer;

	private bool triggered;

	void Awake () 
	{
        cubeRenderer = child.GetComponent<Renderer>();
		quadRenderer = quad.GetComponent<Renderer>();

		quad.gameObject.SetActive(false);	
	}

	public void OnTouched(int prevOccupier, int occupier)
	{
		if (triggered)
			return;

		triggered = true;

		// The string overload passes 1.5 as speed, so the animation lasts 1 / 1.5 ≈ 0.67 s.
		StartCoroutine("TurnDownAnim", 1.5f);
	}

    /// <summary>
    /// the surface appear , cube down animation
    /// when OnTouched method is called
    /// </summary>
	private IEnumerator TurnDownAnim(float speed)
	{
		quad.gameObject.SetActive(true);
		
		float timer = 0f;
		float raiseTime = 1f / speed;
		while (timer < raiseTime)
		{
			timer += Time.deltaTime;
			float progress = Mathf.Clamp01(timer / raiseTime);
			
			// Over that time _Height eases 1.7 to 0, the quad scale 1 to 5, and _Alpha 1 to 0.
			float cubeLocalScaleY = EasingFunction.EaseOutSine(1.7f, 0f, progress);
			cubeRenderer.material.SetFloat("_Height", cubeLocalScaleY);

			float quadLocalScale = EasingFunction.EaseOutCubic(1f, 5f, progress);
			quad.localScale = new Vector3(quadLocalScale, quadLocalScale, 1f);

			float quadAlpha = EasingFunction.EaseOutSine(1f, 0f, progress);
			quadRenderer.material.SetFloat("_Alpha", quadAlpha);
			yield return null;
		}

		// Only the height is forced to its end value; the quad keeps its last eased scale and
		// alpha.
		cubeRenderer.material.SetFloat("_Height", 0f);
		yield return null;
	}
}
