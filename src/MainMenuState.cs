/*
 * Main title menu. Each button's click plays a sound and then either transitions the title state
 * machine, loads the online lobby scene or quits the application. Every button also gets an
 * EventTrigger that calls OnButtonHovered on pointer enter and on select. Awake also picks which
 * buttons are shown, sets the initial selection and overrides gamepad navigation between the
 * visible buttons. Entering and exiting defer to the base menu state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MainMenuState : TitleMenuState
{
	[Space]
	[SerializeField]
	private Button m_LocalPlayButton;
	[SerializeField]
	private Button m_OnlinePlayButton;

	[Space]
	[SerializeField]
	private Button m_PlayButton;
	[SerializeField]
	private Button m_TrainingButton;
	[SerializeField]
	private Button m_OptionButton;
	[SerializeField]
	private Button m_ExitButton;
	[SerializeField]
	private Button m_OptionButtonBig;

	private void Awake()
	{
		// Add click listener
		m_LocalPlayButton.onClick.AddListener(gotoLocalMatchPage);
		m_OnlinePlayButton.onClick.AddListener(gotoOnlinePage);
		// The play button leads to the same page as local play, but it is hidden below, so only
		// local play is reachable at start.
		m_PlayButton.onClick.AddListener(gotoLocalMatchPage);
		m_TrainingButton.onClick.AddListener(gotoTutorialPage);
		m_OptionButton.onClick.AddListener(gotoOptionPage);
		m_ExitButton.onClick.AddListener(exitGame);
		// Both option buttons open the same page; the big one starts hidden.
		m_OptionButtonBig.onClick.AddListener(gotoOptionPage);

		// Add hovering listener
		EventTrigger.Entry hoverEnterEntry = new EventTrigger.Entry();
		// The same two entry objects are added to the trigger lists of all seven buttons, so
		// changing either entry affects every button.
		hoverEnterEntry.eventID = EventTriggerType.PointerEnter;
		hoverEnterEntry.callback.AddListener((eventData)=>{
			OnButtonHovered();
		});

		EventTrigger.Entry selectEntry = new EventTrigger.Entry();
		selectEntry.eventID = EventTriggerType.Select;
		selectEntry.callback.AddListener((eventData)=>{
			OnButtonHovered();
		});

		// Add event trigger component
		var etLocal = m_LocalPlayButton.gameObject.AddComponent<EventTrigger>();
		// Registering both PointerEnter and Select makes the hover callback fire for mouse
		// movement and for keyboard or gamepad selection alike.
		etLocal.triggers.Add(hoverEnterEntry);
		etLocal.triggers.Add(selectEntry);

		var etOnline = m_OnlinePlayButton.gameObject.AddComponent<EventTrigger>();
		etOnline.triggers.Add(hoverEnterEntry);
		etOnline.triggers.Add(selectEntry);

		var etPlay = m_PlayButton.gameObject.AddComponent<EventTrigger>();
		etPlay.triggers.Add(hoverEnterEntry);
		etPlay.triggers.Add(selectEntry);

		var etTraining = m_TrainingButton.gameObject.AddComponent<EventTrigger>();
		etTraining.triggers.Add(hoverEnterEntry);
		etTraining.triggers.Add(selectEntry);

		var etOption = m_OptionButton.gameObject.AddComponent<EventTrigger>();
		etOption.triggers.Add(hoverEnterEntry);
		etOption.triggers.Add(selectEntry);

		var etOptionBig = m_OptionButtonBig.gameObject.AddComponent<EventTrigger>();
		etOptionBig.triggers.Add(hoverEnterEntry);
		etOptionBig.triggers.Add(selectEntry);

		var etExit = m_ExitButton.gameObject.AddComponent<EventTrigger>();
		etExit.triggers.Add(hoverEnterEntry);
		etExit.triggers.Add(selectEntry);

		// Set UI default selectable
		m_InitialSelectable = m_LocalPlayButton.gameObject;

		// Set Hide/Show button
		m_PlayButton.gameObject.SetActive(false);
		// Among the play options only local and online play start visible, and the navigation
		// links below are set up for this layout.
		m_OptionButtonBig.gameObject.SetActive(false);
		m_OnlinePlayButton.gameObject.SetActive(true);
		m_LocalPlayButton.gameObject.SetActive(true);

		// Up and down link local and online play to each other. The option and exit buttons point
		// sideways to online play, and training points to local play in both directions.
		m_OnlinePlayButton.SetNavigation(NavigationDirection.Up, m_LocalPlayButton);
		m_LocalPlayButton.SetNavigation(NavigationDirection.Down, m_OnlinePlayButton);

		m_OptionButton.SetNavigation(NavigationDirection.Left, m_OnlinePlayButton);

		m_TrainingButton.SetNavigation(NavigationDirection.Left, m_LocalPlayButton);
		m_TrainingButton.SetNavigation(NavigationDirection.Right, m_LocalPlayButton);
		m_ExitButton.SetNavigation(NavigationDirection.Right, m_OnlinePlayButton);

		// Every direction from the dummy selectable leads to local play, so the first navigation
		// input from it lands on the default button.
		var dummySelectable = m_DummySelectable.GetComponent<Selectable>();
		dummySelectable.SetNavigation(NavigationDirection.Down, m_LocalPlayButton);
		dummySelectable.SetNavigation(NavigationDirection.Left, m_LocalPlayButton);
		dummySelectable.SetNavigation(NavigationDirection.Up, m_LocalPlayButton);
		dummySelectable.SetNavigation(NavigationDirection.Right, m_LocalPlayButton);
	}

	/// <summary>
	/// Both overrides only forward to the base menu state.
	/// </summary>
	protected override void onEnter(TitleStateMachine fsm, TitleState prevState)
	{
		base.onEnter(fsm, prevState);
	}

	protected override void onExit(TitleState nextState)
	{
		base.onExit(nextState);
	}

	private void gotoLocalMatchPage()
	{
		AudioManager.Play2dSound("ShowPanel");
		m_StateMachine.TransitionToState(m_StateMachine.MatchMenuState);
	}
	private void gotoOnlinePage()
	{
		AudioManager.Play2dSound("ShowPanel");
		// Online play leaves the title state machine entirely by loading another scene instead of
		// transitioning.
		SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.OnlineLobby);
	}
	private void gotoTutorialPage()
	{
		AudioManager.Play2dSound("ShowPanel");
		m_StateMachine.TransitionToState(m_StateMachine.TutorialMenuState);
	}
	private void gotoOptionPage()
	{
		AudioManager.Play2dSound("ShowPanel");
		m_StateMachine.TransitionToState(m_StateMachine.OptionMenuState);
	}
	private void exitGame()
	{
		// Application.Quit has no effect when running inside the Unity editor.
		Application.Quit();
	}
}
