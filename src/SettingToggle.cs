/*
 * A settings toggle button that keeps its on state and its hover state and mirrors both into
 * animators. Init must run before Toggle because it is where the body Animator is fetched.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingToggle : MonoBehaviour
{
    [SerializeField]
    private Animator ToggleAnimator;
    private Animator BodyAnimator;

    [SerializeField]
    public bool InitState;

    private bool toggle;
    private bool hover;

    private void Awake()
    {
    }

    public void Init()
    {
        // The body Animator lives on this GameObject. Until Init assigns it, Toggle would use a
        // null reference.
        BodyAnimator = gameObject.GetComponent<Animator>();
        toggle = InitState;
        // Both animators get the same "On" bool so the knob and the body stay in step.
        ToggleAnimator.SetBool("On", toggle);
        BodyAnimator.SetBool("On", toggle);

    }
    public void Toggle()
    {
        toggle = !toggle;
        ToggleAnimator.SetBool("On", toggle);
        BodyAnimator.SetBool("On", toggle);

        // The same toggle sound plays with argument 1.5 when switching on and 0.5 when switching
        // off.
        if (toggle)
            AudioManager.Play3dSoundAtCamera("Toggle", 1.5f);
        else
            AudioManager.Play3dSoundAtCamera("Toggle", 0.5f);
    }

    /// <summary>
    /// Only ToggleAnimator gets "Hover", and the select sound plays only on enter, not on exit.
    /// </summary>
    public void OnHover(bool enter)
    {
        hover = enter;
        ToggleAnimator.SetBool("Hover", hover);
        if (enter)
            AudioManager.Play3dSoundAtCamera("VerticalSelect0");

    }
}
