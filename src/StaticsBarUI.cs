/*
 * Drives one bar of a statistics chart. Value is a fraction where 1 counts as full; it is eased,
 * multiplied by MaxScale, and applied as the bar's scale on the chosen axes, and each change
 * raises OnValueChange. While the bar is enabled, that event moves the label to just below the Top
 * marker. PopIcon places an icon above Top and scales it in with the pop ease, and Update keeps
 * the icon pinned above Top every frame after that.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaticsBarUI : MonoBehaviour
{
    [Header("Reference")]
    [SerializeField]
    RectTransform m_Target = default;
    public RectTransform Top
    {
        get => m_Top;
    }
    [SerializeField]
    RectTransform m_Top = default;
    [SerializeField]
    RectTransform m_ValueLabel = default;
    /// <summary>
    /// Set by PopIcon; once set, Update moves it every frame.
    /// </summary>
    public RectTransform Icon { get; set; }

    private Text m_LabelText;

    public int LabelTextInt;

    [Header("Settings")]
    [SerializeField]
    EasingFunction.Ease m_AddScoreEaseType;
    public EasingFunction.Ease AddScoreEaseType
    {
        get =>  m_AddScoreEaseType;
    }

    [SerializeField]
    EasingFunction.Ease m_PopIconEaseType = EasingFunction.Ease.EaseOutElastic;
    public EasingFunction.Ease PopIconEaseType
    {
        get => m_PopIconEaseType;
    }

    /// <summary>
    /// Axes that are not scaled stay at 1; by default only the height grows.
    /// </summary>
    [SerializeField]
    bool ScaleOnY = true;
    [SerializeField]
    bool ScaleOnX = false;

    public PopIconState IconState
    {
        get => m_IconState;
        private set => m_IconState = value;
    }

    PopIconState m_IconState = PopIconState.None;
    float m_IconPopTimer = 0.0f;

    public delegate void OnValueChangeAction(float value);
    public event OnValueChangeAction OnValueChange;


    private void Awake()
    {
        m_LabelText = m_ValueLabel.GetComponent<Text>();   
    }
    private void OnEnable()
    {
        // The label handler is attached only while enabled, so a disabled bar's label stays where
        // it is.
        OnValueChange += updateLabelPosition;
    }

    private void OnDisable()
    {
        OnValueChange -= updateLabelPosition;
    }

    public bool IsFull()
    {
        // float.Epsilon is the smallest positive float, so this holds only when Value is exactly
        // 1.
        return (Mathf.Abs(Value - 1.0f) < float.Epsilon);
    }

    public bool IsIconPopped()
    {
        // The pop timer advances 1.2 per second, so this becomes true a little after 0.83 seconds
        // of popping.
        return ( m_IconPopTimer > 1.0f);
    }

    float m_Value;
    public float Value
    {
        get => m_Value;
        set
        {
            m_Value = value;
            // Example: if the ease maps Value to 0.5 and MaxScale is 2, the scaled axes get 1, the
            // others stay at 1, and z is kept.
            float scaleRate = EasingFunction.GetEasingFunction(m_AddScoreEaseType)(0.0f,1.0f,m_Value);
            float targetScale = MaxScale * scaleRate;
            float t0 = (ScaleOnX) ? targetScale : 1.0f;
            float t1 = (ScaleOnY) ? targetScale : 1.0f;
            m_Target.localScale = new Vector3(t0, t1, m_Target.localScale.z);

            // Raised after the new scale has been applied.
            if (OnValueChange != null)
            {
                OnValueChange(m_Value);
            }
        }
    }

    float m_MaxScale = 0.0f;
    public float MaxScale
    {
        get => m_MaxScale;
        set
        {
            // Reapplies the scale for the current Value but raises no OnValueChange, so the label
            // does not move here.
            m_MaxScale = value;
            // 更新當前物件
            float scaleRate = EasingFunction.GetEasingFunction(m_AddScoreEaseType)(0.0f, 1.0f, Value);
            float targetScale = m_MaxScale * scaleRate;
            float t0 = (ScaleOnX) ? targetScale : 1.0f;
            float t1 = (ScaleOnY) ? targetScale : 1.0f;
            m_Target.localScale = new Vector3(t0, t1, m_Target.localScale.z);
        }
    }

    public Color BarColor
    {
        // Fetches the Image on the bar target on every access.
        get => m_Target.GetComponent<Image>().color;
        set => m_Target.GetComponent<Image>().color = value;
    }

    public string LabelText
    {
        get => m_LabelText.text;
        set => m_LabelText.text = value;
    }

    private void updateLabelPosition(float value)
    {
        // Unity's overloaded bool check treats a destroyed label as absent.
        if (!m_ValueLabel) { return; }
        // Places the label 30 units below Top's world position, then keeps its anchored y at -10
        // or higher; e.g. -25 becomes -10.
        Vector3 offset = new Vector3(0.0f, -30.0f, 0.0f);
        Vector3 targetPos = m_Top.position + offset;

        // 移動 Text 位置
        m_ValueLabel.position = targetPos;

        // 限制Y軸高度
        var anchoredPos = m_ValueLabel.anchoredPosition;
        if (anchoredPos.y < -10f) { anchoredPos.y = -10.0f; }
        m_ValueLabel.anchoredPosition = anchoredPos;
    }

    /// <summary>
    /// Puts the icon 40 units above Top in anchored space and starts the pop; from then on Update
    /// sets its scale every frame.
    /// </summary>
    public void PopIcon(RectTransform _icon)
    {
        Icon = _icon;
        Vector2 offset = new Vector2(0.0f, 40f);
        Icon.position = m_Top.position;
        Icon.anchoredPosition += offset;
        IconState = PopIconState.Popping;
    }

    private void Update()
    {
        // 動畫
        if (IconState == PopIconState.Popping)
        {
            // 進度
            m_IconPopTimer += Time.deltaTime * 1.2f;

            float scaleRate;

            // Eases from 0 to 1 while the timer is below 1, then holds full scale and marks the
            // icon popped.
            if (m_IconPopTimer < 1.0f)
            {
                scaleRate = EasingFunction.GetEasingFunction(PopIconEaseType)(0.0f, 1.0f, m_IconPopTimer);
            }
            else
            {
                scaleRate = 1.0f;
                IconState = PopIconState.Popped;
            }

            Icon.localScale = new Vector3(scaleRate, scaleRate, 1.0f);
        }

        // Runs every frame after a pop, even once popped, so the icon follows Top wherever it
        // moves.
        if (Icon != null)
        {
            Vector2 offset = new Vector2(0.0f, 40f);
            Icon.position = m_Top.position;
            Icon.anchoredPosition += offset;
        }
    }

    public enum PopIconState
    {
        None,
        Popping,
        Popped
    }
}
