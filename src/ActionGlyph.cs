/*
 * Shows a sprite on the attached Image that matches the input device a given player last used for
 * a given action. Awake caches the Image and the glyph data for m_ActionId. OnEnable subscribes to
 * that player's input set, reads its current device and joystick type, and picks a sprite at once.
 * Each later device change swaps the sprite again and raises OnImageSpriteChanged. OnDisable
 * unsubscribes so the handler does not outlive the component.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

[RequireComponent(typeof(Image))]
public class ActionGlyph : MonoBehaviour {
	[Range(0, 3)]
	[SerializeField]
	private int m_PlayerId;
	[ActionIdProperty(typeof(RewiredConsts.Action))]
	[SerializeField]
	private int m_ActionId;

	/// <summary>
	/// Starts as an empty delegate so it can be invoked without a null check.
	/// </summary>
	public event System.Action OnImageSpriteChanged = () => {};

	private Image m_Image;
	private ActionGlyphData m_Data;
	private InputDevice m_CurrentInputDevice;
	private JoystickType m_CurrentJoystickType;

	private void Awake() {
		m_Image = GetComponent<Image>();
		// Awake runs before OnEnable, so m_Data is ready when the first sprite is picked there.
		m_Data = InputControlManager.Instance.GetActionGlyphData(m_ActionId);
	}

	private void OnEnable() {
		var inputSet = InputControlManager.Instance.GetPlayerInputSet(m_PlayerId);
		inputSet.OnLastActiveInputDeviceChanged += handleOnLastActionInputDeviceChanged;
		m_CurrentInputDevice = inputSet.LastActiveInputDevice;
		m_CurrentJoystickType = inputSet.LastActiveJoystickType;

		changeImageSprite(m_CurrentInputDevice, m_CurrentJoystickType);
	}

	private void OnDisable() {
		// Skips unsubscribing when no manager instance exists.
		if (InputControlManager.Instance != null) {
			var inputSet = InputControlManager.Instance.GetPlayerInputSet(m_PlayerId);
			inputSet.OnLastActiveInputDeviceChanged -= handleOnLastActionInputDeviceChanged;
		}
	}

	private void handleOnLastActionInputDeviceChanged(InputDevice device, JoystickType joystickType) {
		m_CurrentInputDevice = device;
		m_CurrentJoystickType = joystickType;
		changeImageSprite(device, joystickType);
	}

	private void changeImageSprite(InputDevice device, JoystickType joystickType) {
		// A device or joystick type with no case leaves the current sprite as it is, yet
		// OnImageSpriteChanged still fires below.
		switch (device) {
			case InputDevice.MouseAndKeyboard:
				m_Image.sprite = m_Data.KeyboardGlyph;
				break;
			case InputDevice.Joystick:
				switch (joystickType) {
					case JoystickType.GeneralJoystick:
						m_Image.sprite = m_Data.GeneralJoystickGlyph;
						break;
					case JoystickType.JoyConLeft:
						m_Image.sprite = m_Data.JoyConLeftGlyph;
						break;
					case JoystickType.JoyConRight:
						m_Image.sprite = m_Data.JoyConRightGlyph;
						break;
				}
				break;
		}

		OnImageSpriteChanged();
	}
}
