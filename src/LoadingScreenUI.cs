/*
 * Shows loading progress and hint animations during scene transitions. It listens to the scene
 * loader's task queue for a target progress value and to its scene state changes. Those state
 * changes start TweenManager fades, scales and slides of the progress and pre-loading canvases.
 * Update eases the visible bar toward the target each frame, and FixedUpdate steps the pre-load
 * cube animation at the fixed time step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreenUI : MonoBehaviour
{
    // UI Movement & Animation Config
    private Vector2 movieCenterPos = new Vector2(40, 100);
    /// <summary>
    /// Both offsets are added to movieCenterPos, so the hint movie enters from (-1080, -740) and
    /// leaves toward (1160, 940).
    /// </summary>
    private Vector2 movieEntryOffset = new Vector2(-1120, -840);
    private Vector2 movieExitOffset = new Vector2(1120, 840);

    private Vector2 progressPos = new Vector2(0, 50);
    /// <summary>
    /// The progress panel slides 30 units down from progressPos as it fades out.
    /// </summary>
    private Vector2 progressExitOffset = new Vector2(0, -30);

    private bool m_IsInitialPreLoad = true;

    [Header("Manager Reference")]

    [SerializeField]
    private LoadingMovieManager m_LoadingMovieManager;

    [Header("UI Reference")]

    [SerializeField]
    private CanvasGroup m_ProgressCanvasGroup;

    [SerializeField]
    private Image m_ProgressBarImage;

    [SerializeField]
    private Text m_ProgressBarText;

    [SerializeField]
    private RectTransform m_loadingHintMovie;

    [Space]

    [SerializeField]
    private Canvas m_PreLoadingUICanvas;

    [SerializeField]
    private CanvasGroup m_PreLoadingUICanvasGroup;


    private static LoadingScreenUI s_Instance = null;

    private float m_Progress = 0.0f;

    /// <summary>
    /// The same handlers are removed in OnDisable, so a disabled screen gets no events;
    /// SceneLoadingManager.Instance must already exist when this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        SceneLoadingManager.Instance.TaskQueue.OnProgressChanged += handleOnLoadingProgressChanged;

        SceneLoadingManager.OnSceneStateChanged += handleOnSceneStateChanged;
    }

    private void OnDisable()
    {
        SceneLoadingManager.Instance.TaskQueue.OnProgressChanged -= handleOnLoadingProgressChanged;

        SceneLoadingManager.OnSceneStateChanged -= handleOnSceneStateChanged;
    }

    private void Update()
    {
        // Exponential smoothing: each frame closes a Time.deltaTime * 10 share of the gap, so at
        // 60 fps about a sixth of the remaining distance is covered per frame.
        float progress = Mathf.Lerp(m_ProgressBarImage.fillAmount, m_Progress, Time.deltaTime * 10f);
        m_ProgressBarImage.fillAmount = progress;

        // CeilToInt rounds up, so a fill of 0.123 shows 13% and any nonzero fill shows at least
        // 1%.
        m_ProgressBarText.text = string.Format("{0}%", Mathf.CeilToInt(progress * 100));
    }

    private void FixedUpdate()
    {
        // Drives the pre-load cube movie with the fixed time step rather than the frame time.
        PreLoadMovieManager.instance._Update(Time.fixedDeltaTime);
    }

    private void handleOnSceneStateChanged(SceneLoadingManager.SceneState state)
    {
        handleOnSceneStateChanged_PreLoad(state);
    }

    private void handleOnSceneStateChanged_PreLoad(SceneLoadingManager.SceneState state)
    {
        if (state == SceneLoadingManager.SceneState.FadingOut) {
            m_PreLoadingUICanvas.enabled = true;
        }
        else if (state == SceneLoadingManager.SceneState.None) {
            // Setting fillAmount directly, not only the target, keeps Update from easing the bar
            // down from the previous load's value.
            m_ProgressBarImage.fillAmount = 0f;
            m_ProgressBarText.text = string.Format("{0}%", 0);
            handleOnLoadingProgressChanged(0f);
        }
        else if (state == SceneLoadingManager.SceneState.PreLoading) {
            (m_ProgressCanvasGroup.transform as RectTransform).anchoredPosition = progressPos;
            // One tween value fades in both groups and grows the pre-loading canvas from zero
            // scale.
            TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 1.0f / SceneLoadingManager.Instance.PreLoadingTime * 2f, (float progress) =>
            {
                m_ProgressCanvasGroup.alpha = progress;
                m_PreLoadingUICanvasGroup.alpha = progress;
                m_PreLoadingUICanvasGroup.transform.localScale = Vector3.one * progress;
            });
        }
        else if (state == SceneLoadingManager.SceneState.PreFadingIn) {
            TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 1.0f / SceneLoadingManager.Instance.PreFadingInTime * 1.5f, (float progress) =>
            {
                m_ProgressCanvasGroup.alpha = 1f - progress;
                m_PreLoadingUICanvasGroup.alpha = 1f - progress;
            }, () =>
            {
                // Runs when the fade tween completes, so the canvas is hidden only after it has
                // faded out.
                m_PreLoadingUICanvas.enabled = false;
            });
            // Runs alongside the fade, sliding the progress panel down by progressExitOffset.
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine, 1.0f / SceneLoadingManager.Instance.PreFadingInTime * 1.5f, (float progress) =>
            {
                (m_ProgressCanvasGroup.transform as RectTransform).anchoredPosition = Vector2.LerpUnclamped(progressPos, progressPos + progressExitOffset, progress);
            });

            m_IsInitialPreLoad = false;
        }
    }

    private void handleOnSceneStateChanged_Normal(SceneLoadingManager.SceneState state)
    {
        if (state == SceneLoadingManager.SceneState.None) {
            m_ProgressBarImage.fillAmount = 0f;
            m_ProgressBarText.text = string.Format("{0}%", 0);
            handleOnLoadingProgressChanged(0f);
        }
        else if (state == SceneLoadingManager.SceneState.PreLoading) {
            // Starts a random hint animation before the movie slides in.
            m_LoadingMovieManager.Play();

            (m_ProgressCanvasGroup.transform as RectTransform).anchoredPosition = progressPos;
            TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 1.0f / SceneLoadingManager.Instance.PreLoadingTime, (float progress) =>
            {
                m_ProgressCanvasGroup.alpha = progress;
            });

            m_loadingHintMovie.anchoredPosition = movieEntryOffset + movieCenterPos;
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutBack, 1.0f / SceneLoadingManager.Instance.PreLoadingTime, (float progress) =>
            {
                // LerpUnclamped lets the EaseOutBack curve overshoot past the center before
                // settling, which a clamped Lerp would cut off.
                m_loadingHintMovie.anchoredPosition = Vector2.LerpUnclamped(movieEntryOffset + movieCenterPos, movieCenterPos, progress);
            });
        }
        else if (state == SceneLoadingManager.SceneState.PreFadingIn) {
            TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 1.0f / SceneLoadingManager.Instance.PreFadingInTime * 3f, (float progress) =>
            {
                m_ProgressCanvasGroup.alpha = 1f - progress;
            });
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine, 1.0f / SceneLoadingManager.Instance.PreFadingInTime * 3f, (float progress) =>
            {
                (m_ProgressCanvasGroup.transform as RectTransform).anchoredPosition = Vector2.LerpUnclamped(progressPos, progressPos + progressExitOffset, progress);
            });

            TweenManager.Instance.Tween(EasingFunction.Ease.EaseInBack,   1.0f / SceneLoadingManager.Instance.PreFadingInTime, (float progress) =>
            {
                // EaseInBack dips below zero first, so the movie pulls slightly toward the lower
                // left before flying off to the upper right.
                m_loadingHintMovie.anchoredPosition = Vector2.LerpUnclamped(movieCenterPos, movieExitOffset + movieCenterPos, progress);
            });
        }
        else if (state == SceneLoadingManager.SceneState.FadingIn) {
            m_LoadingMovieManager.Stop();
        }
    }

    private void handleOnLoadingProgressChanged(float progress)
    {
        // Only stores the target; Update performs the visible easing toward it.
        m_Progress = progress;
    }
}
