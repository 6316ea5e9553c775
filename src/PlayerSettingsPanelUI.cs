/*
 * Drives one player's slot on the pre-match settings screen: joining and leaving, skin and color
 * choice, and the ready state, shown through a 3D preview cube that pops when it changes. Init
 * must run first, because it sets Identity, records the cube's base height and sets the selector
 * ranges. EnableSelectorCallback and DisableSelectorCallback then add and remove the selector
 * subscriptions as a pair. Selector events call MatchManager, and the settings it produces come
 * back through the OnPlayer* methods. Those methods refresh the preview and, for the local player
 * in a networked room, store and send the choice. _Update is called from outside to run the pop
 * animation and the input checks.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerSettingsPanelUI : MonoBehaviour
{
	/// <summary>
	/// The values 1 to 3 match the aState codes that SetSelectGameObjectState uses.
	/// </summary>
	public enum SelectState
	{
		Leave,
		Skin,
		Color,
		Ready
	}

	private int m_Identity;

	/// <summary>
	/// The length of the pop in _Update's timeStep units; m_PopScale divides the pop's deviation
	/// from unit scale.
	/// </summary>
	private float m_PopSpeed = 0.23f;

	private float m_PopScale = 1.8f;

	[Space]
	[Header("Reference")]
	[SerializeField]
	private PlayerSettingsState m_PlayerSettingsState;

	[SerializeField]
	private PlayerEventSystem m_EventSystem;

	[SerializeField]
	private GameObject m_PreviewCubeObject;

	[Space]
	[SerializeField]
	private Selector m_LeaveSelector;

	[SerializeField]
	protected Selector m_SkinSelector;

	[SerializeField]
	protected Selector m_ColorSelector;

	[SerializeField]
	private Selector m_ReadySelector;

	[Space]
	[SerializeField]
	protected GameObject m_JoinPanel;

	[SerializeField]
	private GameObject m_AiJoinPanel;

	[SerializeField]
	protected GameObject m_LeavePanel;

	[Space]
	[SerializeField]
	private SelectorCursor m_SkinCursor;

	[SerializeField]
	private SelectorCursor m_ColorCursor;

	[SerializeField]
	private SelectorCursor m_ReadyCursor;

	[Space]
	[SerializeField]
	private Image m_AIColorImage;

	[SerializeField]
	private GameObject m_LeaveNotify;

	[SerializeField]
	private GameObject m_ColorIndicator;

	[SerializeField]
	private RectTransform m_ReadyTransform;

	[SerializeField]
	private Image m_ImgHost;

	private SelectState m_SelectState;

	private bool m_IsPlayingPopAnimation;

	private float m_PopTimer;

	private float m_PreviewCubeObject_originY;

	private TweenManager.Tweener m_ReadyTweener;

	public int Identity
	{
		get
		{
			return m_Identity;
		}
		private set
		{
			m_Identity = value;
		}
	}

	public PlayerSettingsState PlayerSettingsStates => m_PlayerSettingsState;

	public PlayerEventSystem EventSystem => m_EventSystem;

	public Selector ColorSelector => m_ColorSelector;

	public SelectState State
	{
		get
		{
			return m_SelectState;
		}
		// The state is always stored locally. It is also written to PlayerData and sent only when
		// in a room and this slot belongs to the local player (PlayerNum equals Identity).
		private set
		{
			m_SelectState = value;
			if (NetworkMgr.Ins.InRoom && NetworkMgr.Ins.PlayerNum == Identity)
			{
				NetworkMgr.Ins.PlayerData[Identity].selectState = (int)m_SelectState;
				SendRevMessage.SendSelectState(-1, (int)m_SelectState);
			}
		}
	}

	public void Init(bool isHost, int identity)
	{
		Identity = identity;
		// Recorded before any join call, because OnPlayerJoinMatch moves the cube back to this
		// height.
		m_PreviewCubeObject_originY = m_PreviewCubeObject.transform.position.y;
		// Both ranges reach one step past each end of their lists. The value-changed handlers
		// reject -1 and Count, so only valid indices reach MatchManager.
		m_SkinSelector.minValue = -1f;
		m_SkinSelector.maxValue = GameCollectables.Skins.Count;
		m_ColorSelector.minValue = -1f;
		m_ColorSelector.maxValue = GameConstant.ColorList.Count;
		PlayerMatchSettings playerMatchSettings = MatchManager.Instance.GetPlayerMatchSettings(identity);
		if (MatchManager.Instance.IsOnlineMatch)
		{
			m_LeavePanel.transform.Find("AddPlayer/Text").gameObject.SetActive(false);
			initOnlineMatchUI(playerMatchSettings);
		}
		else
		{
			initLocalMatchUI(playerMatchSettings);
		}
		UpdateImgHost();
	}

	public void UpdateImgHost()
	{
		// The Count check keeps the ActorList index in range when there are fewer actors than
		// slots.
		bool flag = NetworkMgr.Ins.InRoom && Identity < NetworkMgr.Ins.ActorList.Count && NetworkMgr.Ins.ActorList[Identity] == NetworkMgr.Ins.ActorHostID;
		m_ImgHost.gameObject.SetActive(flag);
		// The leave notice shows when offline, and when online only for the host.
		m_LeaveNotify.SetActive(!NetworkMgr.Ins.InRoom || NetworkMgr.Ins.IsActorHost());
	}

	public void _Update(float timeStep)
	{
		if (m_IsPlayingPopAnimation)
		{
			m_PopTimer += timeStep;
			if (m_PopTimer > m_PopSpeed)
			{
				m_IsPlayingPopAnimation = false;
				// Returning here skips the occupancy and confirm checks for this one frame.
				return;
			}
			else
			{
				float time = m_PopTimer / m_PopSpeed;
				float num = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseOutBack)(0f, 1f, time);
				float p = EasingFunction.GetEasingFunction(EasingFunction.Ease.Linear)(0.5f, -0.5f, time);
				// The eased value plus a linear ramp from 0.5 to -0.5, plus 0.5, equals 1 at both
				// ends (t=0: 0+0.5+0.5; t=1: 1-0.5+0.5), with EaseOutBack's overshoot in between.
				// Dividing by m_PopScale and adding 1-1/m_PopScale keeps 1 fixed and shrinks the
				// swing to 1/1.8 of its size.
				num += p + 0.5f;
				num = num / m_PopScale + 1f - 1f / m_PopScale;
				m_PreviewCubeObject.transform.GetChild(0).transform.localScale = new Vector3(num, num, num);
			}
		}
		// An occupied slot with human settings runs the movement check. An empty slot waits for
		// its Rewired player's UIConfirm press and then focuses the skin selector.
		if (m_PlayerSettingsState.PlayerStates[Identity].IsOccupied)
		{
			PlayerMatchSettings playerMatchSettings = MatchManager.Instance.GetPlayerMatchSettings(Identity);
			if (playerMatchSettings != null && !playerMatchSettings.IsAI)
			{
				PreStartState.DoChkMoveDirection(true, Identity);
			}
		}
		else if (Rewired.ReInput.players.GetPlayer(Identity).GetButtonDown("UIConfirm"))
		{
			EventSystem.SetSelectedGameObject(m_SkinSelector.gameObject);
		}
	}

	public void EnableSelectorCallback()
	{
		// Each call adds another copy of every handler, so calls must alternate with
		// DisableSelectorCallback.
		m_ColorSelector.onValueChanged.AddListener(OnColorSelectorValueChanged);
		m_ColorSelector.OnSelectorSelected += OnSelectColor;
		m_ColorSelector.OnSelectorDeselected += OnDeselectColor;
		m_SkinSelector.onValueChanged.AddListener(OnSkinSelectorValueChanged);
		m_SkinSelector.OnSelectorSelected += OnSelectSkin;
		m_SkinSelector.OnSelectorDeselected += OnDeselectSkin;
		m_ReadySelector.OnSelectorSelected += OnSelectReady;
		m_ReadySelector.OnSelectorDeselected += OnDeselectReady;
		if (m_LeaveSelector != null)
		{
			m_LeaveSelector.OnSelectorSelected += OnSelectLeave;
			m_LeaveSelector.OnSelectorDeselected += OnDeselectLeave;
			// In a networked room the leave selector is disabled; DisableSelectorCallback turns it
			// back on.
			if (NetworkMgr.Ins.InRoom)
			{
				m_LeaveSelector.enabled = false;
			}
			else
			{
				m_LeaveSelector.enabled = true;
			}
		}
	}

	public void DisableSelectorCallback()
	{
		m_ColorSelector.onValueChanged.RemoveListener(OnColorSelectorValueChanged);
		m_ColorSelector.OnSelectorSelected -= OnSelectColor;
		m_ColorSelector.OnSelectorDeselected -= OnDeselectColor;
		m_SkinSelector.onValueChanged.RemoveListener(OnSkinSelectorValueChanged);
		m_SkinSelector.OnSelectorSelected -= OnSelectSkin;
		m_SkinSelector.OnSelectorDeselected -= OnDeselectSkin;
		m_ReadySelector.OnSelectorSelected -= OnSelectReady;
		m_ReadySelector.OnSelectorDeselected -= OnDeselectReady;
		if (m_LeaveSelector != null)
		{
			m_LeaveSelector.OnSelectorSelected -= OnSelectLeave;
			m_LeaveSelector.OnSelectorDeselected -= OnDeselectLeave;
			m_LeaveSelector.enabled = true;
		}
	}

	private void initOnlineMatchUI(PlayerMatchSettings matchSettings)
	{
		// Online, focus always starts on the skin selector, whether or not settings exist.
		if (matchSettings != null)
		{
			if (matchSettings.IsAI)
			{
				m_JoinPanel.SetActive(false);
			}
			else
			{
				m_JoinPanel.SetActive(true);
			}
			EventSystem.firstSelectedGameObject = m_SkinSelector.gameObject;
			// Join runs first, so the join panel is already active when OnPlayerChangeColor checks
			// activeInHierarchy to tint the indicator.
			OnPlayerJoinMatch(matchSettings);
			OnPlayerChangeSkin(matchSettings);
			OnPlayerChangeColor(matchSettings);
		}
		else
		{
			EventSystem.firstSelectedGameObject = m_SkinSelector.gameObject;
		}
	}

	private void initLocalMatchUI(PlayerMatchSettings prevMatchSettings)
	{
		if (prevMatchSettings != null)
		{
			// In a local match, an AI slot or an empty slot starts with focus on the leave
			// selector, and a human slot starts on the skin selector.
			if (prevMatchSettings.IsAI)
			{
				EventSystem.firstSelectedGameObject = m_LeaveSelector.gameObject;
			}
			else
			{
				EventSystem.firstSelectedGameObject = m_SkinSelector.gameObject;
			}
			OnPlayerJoinMatch(prevMatchSettings);
			OnPlayerChangeSkin(prevMatchSettings);
			OnPlayerChangeColor(prevMatchSettings);
		}
		else
		{
			EventSystem.firstSelectedGameObject = m_LeaveSelector.gameObject;
		}
	}

	public void OnPlayerJoinMatch(PlayerMatchSettings settings)
	{
		Vector3 position = m_PreviewCubeObject.transform.position;
		// Moves the cube back to the height recorded in Init, so Init must have run.
		position.y = m_PreviewCubeObject_originY;
		m_PreviewCubeObject.transform.position = position;
		// An AI join hides the leave and skin selectors and shows the cube already in its ready
		// "fly" animation. A human join shows the cube in its "waiting" animation.
		if (settings.IsAI)
		{
			m_AiJoinPanel.SetActive(true);
			m_LeavePanel.SetActive(false);
			if (m_LeaveSelector != null)
			{
				m_LeaveSelector.gameObject.SetActive(false);
			}
			m_SkinSelector.gameObject.SetActive(false);
			m_PreviewCubeObject.SetActive(true);
			setPreviewCubeReadyAnim();
			AudioManager.Play3dSoundAtCamera("LockPlayer0", 1f, true);
		}
		else
		{
			m_JoinPanel.SetActive(true);
			m_LeavePanel.SetActive(false);
			m_PreviewCubeObject.SetActive(true);
			setPreviewCubeNotReadyAnim();
			AudioManager.Play3dSoundAtCamera("AddPlayer0", 1f, true);
		}
	}

	public void OnPlayerLeaveMatch(PlayerMatchSettings settings)
	{
		// Reverses the matching branch of OnPlayerJoinMatch and hides the preview cube.
		if (settings.IsAI)
		{
			m_AiJoinPanel.SetActive(false);
			m_LeavePanel.SetActive(true);
			if (m_LeaveSelector != null)
			{
				m_LeaveSelector.gameObject.SetActive(true);
			}
			m_SkinSelector.gameObject.SetActive(true);
			m_PreviewCubeObject.SetActive(false);
		}
		else
		{
			m_JoinPanel.SetActive(false);
			m_LeavePanel.SetActive(true);
			m_PreviewCubeObject.SetActive(false);
		}
		AudioManager.Play2dSound("RemovePlayer0");
	}

	public void OnPlayerChangeColor(PlayerMatchSettings settings)
	{
		int colorId = settings.ColorId;
		Color colorByIndex = GameConstant.GetColorByIndex(colorId);
		changePreviewCubeColor(colorByIndex);
		m_ColorSelector.SetValueWithoutCallback(colorId);
		if (m_JoinPanel.activeInHierarchy)
		{
			m_ColorIndicator.GetComponent<Image>().color = colorByIndex;
		}
		m_AIColorImage.color = colorByIndex;
		// The choice is sent only when the stored color differs, so applying the same value again
		// does not resend it.
		if (NetworkMgr.Ins.InRoom && NetworkMgr.Ins.PlayerNum == Identity && NetworkMgr.Ins.PlayerData[Identity].color != colorId)
		{
			NetworkMgr.Ins.PlayerData[Identity].color = colorId;
			SendRevMessage.SendSelectColor(-1, colorId, NetworkMgr.Ins.PlayerNum);
		}
		popCube();
	}

	public void OnPlayerChangeSkin(PlayerMatchSettings settings)
	{
		// All existing preview children are destroyed before the new skin instance is added under
		// the cube.
		foreach (Transform item in m_PreviewCubeObject.transform)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		int skinId = settings.SkinId;
		Skin skinObject = GameCollectables.GetSkin(skinId).SkinObject;
		changePreviewCubeSkin(skinObject);
		m_SkinSelector.SetValueWithoutCallback(skinId);
		if (NetworkMgr.Ins.InRoom && NetworkMgr.Ins.PlayerNum == Identity && NetworkMgr.Ins.PlayerData[Identity].skin != skinId)
		{
			NetworkMgr.Ins.PlayerData[Identity].skin = skinId;
			SendRevMessage.SendSelectSkin(-1, skinId);
		}
		popCube();
	}

	public void OnPlayerReady()
	{
		AudioManager.Play3dSoundAtCamera("LockPlayer0", 1f, true);
		setPreviewCubeReadyAnim();
	}

	public void OnPlayerNotReady()
	{
		setPreviewCubeNotReadyAnim();
	}

	private void setPreviewCubeReadyAnim()
	{
		m_PreviewCubeObject.GetComponent<PreviewCube>().Display("fly");
	}

	private void setPreviewCubeNotReadyAnim()
	{
		m_PreviewCubeObject.GetComponent<PreviewCube>().Display("waiting");
	}

	private void changePreviewCubeColor(Color color)
	{
		// The bool cast uses Unity's object test, so if the first child has no Skin the color
		// stays unchanged.
		if ((bool)m_PreviewCubeObject.transform.GetChild(0).GetComponent<Skin>())
		{
			m_PreviewCubeObject.transform.GetChild(0).GetComponent<Skin>().MainMeshRenderer.material.color = color;
		}
	}

	private void changePreviewCubeSkin(Skin skin)
	{
		// Instantiated with worldPositionStays false and then set to a local position of zero, so
		// it sits at the cube's origin. For Identity 2 and a prefab named Box, the name becomes
		// Player2-Preview Cube Box(Clone).
		GameObject gameObject = UnityEngine.Object.Instantiate(skin.gameObject, m_PreviewCubeObject.transform, false);
		gameObject.name = "Player" + Identity + "-Preview Cube " + gameObject.name;
		gameObject.layer = LayerMask.NameToLayer("PreviewPlayers");
		// Puts the root and all of its descendants on the PreviewPlayers layer.
		TransformExtension.RecursivelySetChildrenLayers(gameObject.transform, "PreviewPlayers");
		gameObject.transform.localPosition = Vector3.zero;
		// Colors the new instance from MatchManager's current ColorId for this slot.
		gameObject.GetComponent<Skin>().MainMeshRenderer.material.color = GameConstant.GetColorByIndex(MatchManager.Instance.GetPlayerMatchSettings(Identity).ColorId);
	}

	private void popCube()
	{
		// Restarts the pop from zero, even if one is already running.
		m_IsPlayingPopAnimation = true;
		m_PopTimer = 0f;
	}

	public void OnSelectLeave()
	{
		MatchManager.Instance.LeavePlayer(Identity);
		State = SelectState.Leave;
	}

	public void OnDeselectLeave()
	{
		MatchManager.Instance.JoinPlayer(Identity, false);
	}

	public void OnSelectSkin()
	{
		// Moving to skin from Ready first marks the player not ready and clears the ready cursor.
		if (State == SelectState.Ready)
		{
			m_PlayerSettingsState.SetPlayerNotReady(Identity);
			m_ReadyCursor.SetActive(false, false);
			m_ReadyCursor.SetDone(false);
		}
		AudioManager.Play2dSound("VerticalSelect0");
		m_SkinCursor.SetActive(true, false);
		State = SelectState.Skin;
	}

	public void OnDeselectSkin()
	{
		m_SkinCursor.SetActive(false, false);
	}

	public void OnSelectColor()
	{
		// As with skin, leaving Ready for color marks the player not ready.
		if (State == SelectState.Ready)
		{
			m_PlayerSettingsState.SetPlayerNotReady(Identity);
			m_ReadyCursor.SetActive(false, false);
			m_ReadyCursor.SetDone(false);
		}
		AudioManager.Play2dSound("VerticalSelect0");
		m_ColorIndicator.GetComponent<ColorPanelAnim>().SetEaseOut(true);
		m_ColorCursor.SetActive(true, false);
		State = SelectState.Color;
	}

	public void OnDeselectColor()
	{
		m_ColorIndicator.GetComponent<ColorPanelAnim>().SetEaseOut(false);
		m_ColorCursor.SetActive(false, false);
	}

	public void OnSelectReady()
	{
		State = SelectState.Ready;
		m_PlayerSettingsState.SetPlayerReady(Identity);
		m_ReadyCursor.SetActive(true, false);
		m_ReadyCursor.SetDone(true);
		// Any running ready tween is stopped first, so two tweens never write the ready scale at
		// the same time.
		if (m_ReadyTweener != null)
		{
			m_ReadyTweener.Abort();
			m_ReadyTweener = null;
		}
		m_ReadyTweener = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 2.5f, 0.05f, delegate(float progress)
		{
			// Shrinks the ready marker from 1.8 down to 1 as progress rises.
			m_ReadyTransform.localScale = Vector3.LerpUnclamped(Vector3.one * 1.8f, Vector3.one, progress);
		}, delegate
		{
			// Clearing the field on completion lets the next OnSelectReady skip the abort.
			m_ReadyTweener = null;
		}, null);
	}

	public void OnDeselectReady()
	{
	}

	public void OnSkinSelectorValueChanged(float value)
	{
		int num = (int)value;
		// The value is truncated first. With 5 skins, 3 passes, while -1 or 5 returns with no
		// change and no sound.
		if (num < 0 || num >= GameCollectables.Skins.Count)
		{
			return;
		}
		MatchManager.Instance.ChangePlayerSkin(Identity, num);
		AudioManager.Play3dSoundAtCamera("UIPop0", 1f, false);
	}

	public void OnColorSelectorValueChanged(float value)
	{
		int num = (int)value;
		if (num < 0 || num >= GameConstant.ColorList.Count)
		{
			return;
		}
		LoopSelectorCallback component = m_ColorSelector.GetComponent<LoopSelectorCallback>();
		MatchManager.Instance.ChangePlayerColor(Identity, num, component.Direction, false);
		PlayerMatchSettings playerMatchSettings = MatchManager.Instance.GetPlayerMatchSettings(Identity);
		// MatchManager can store a color other than the one requested. When it does, the selector
		// callback receives the stored ColorId: requesting 4 and storing 5 passes 5.
		if (playerMatchSettings != null && playerMatchSettings.ColorId != value)
		{
			component.onValueChanged(playerMatchSettings.ColorId);
		}
		AudioManager.Play3dSoundAtCamera("UIPop0", 1.5f, false);
	}

	public void SetSelectGameObjectState(int aState, bool isSetSelected = true)
	{
		GameObject gameObject = null;
		// Codes 1, 2 and 3 choose the skin, color and ready selectors. Any other code leaves no
		// target and turns every cursor off.
		if (aState == 1)
		{
			gameObject = m_SkinSelector.gameObject;
		}
		else if (aState == 2)
		{
			gameObject = m_ColorSelector.gameObject;
		}
		else if (aState == 3)
		{
			gameObject = m_ReadySelector.gameObject;
		}
		m_SkinCursor.SetActive(aState == 1, !isSetSelected);
		m_ColorCursor.SetActive(aState == 2, !isSetSelected);
		m_ReadyCursor.SetActive(aState == 3, !isSetSelected);
		m_ReadyCursor.SetDone(aState == 3);
		// Ready always takes selection. For example, code 2 with isSetSelected false lights the
		// color cursor without moving the selection.
		if (aState == 3)
		{
			isSetSelected = true;
		}
		if (isSetSelected)
		{
			EventSystem.SetSelectedGameObject(gameObject);
		}
	}
}
