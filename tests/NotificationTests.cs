using System.Collections.Generic;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class NotificationTests
{
    /// <summary>The notification panel as the PreLoad scene holds it, with its table of notifications.</summary>
    internal static NotificationSystem CreateNotificationSystem()
    {
        var go = new GameObject("NotificationSystem");
        go.SetActive(false);
        var system = go.AddComponent<NotificationSystem>();
        UseTestTable(system);
        Boot.Set(system, "m_NotificationCanvasGroup", Boot.Add<CanvasGroup>("Panel", go.transform));
        Boot.Set(system, "m_NotificationText", Boot.Add<Text>("Text", go.transform));
        Boot.Set(system, "m_NotificationIcon", Boot.Add<Image>("Icon", go.transform));
        go.SetActive(true);
        return system;
    }

    /// <summary>Gives the panel a table whose texts the tests know, and a default icon.</summary>
    internal static void UseTestTable(NotificationSystem system)
    {
        var table = ScriptableObject.CreateInstance<NotificationTable>();
        Boot.Set(table, "m_NotificationDataTable", new List<NotificationData>
        {
            new NotificationData { Name = "OnLevelUnlocked", MessageKey = "Small-Name", AudioClipName = "LoadingComplete" },
            new NotificationData { Name = "OnJoystickConnected", MessageKey = "LocalPlayerDefaultName#2", AudioClipName = "LoadingComplete" },
        });
        Boot.Set(system, "m_NotificationDatas", table);
        Boot.Set(system, "m_NotificationTable", table.GetTable());
        Boot.Set(system, "m_DefaultIconSprite", Sprite.Create(new Texture2D(4, 4) { name = "Bell" }, new Rect(0, 0, 4, 4), Vector2.zero));
    }

    /// <summary>The scene's main camera, where 3D sounds are heard.</summary>
    internal static Camera CreateMainCamera()
    {
        var camera = Boot.Add<Camera>("Main Camera");
        camera.gameObject.tag = "MainCamera";
        camera.gameObject.AddComponent<AudioListener>();
        return camera;
    }

    private static NotificationSystem BootToTitleWithNotifications()
    {
        Boot.CreatePreLoadScene();
        UseTestTable(NotificationSystem.Instance);
        Assert.True(Boot.RunToTitle());
        CreateMainCamera();
        return NotificationSystem.Instance;
    }

    private static Vector2 PanelPosition(NotificationSystem system)
    {
        return system.NotificationCanvasGroup.GetComponent<RectTransform>().anchoredPosition;
    }

    // A named notification shows its text, icon and sound, tweens in, holds 3 s, then tweens out.
    [Fact]
    public void NamedNotificationTweensInHoldsAndTweensOut()
    {
        using (new World())
        {
            var system = BootToTitleWithNotifications();

            system.Notify("OnLevelUnlocked");

            Assert.Equal("Small", system.NotificationText.text);
            Assert.Equal("Bell", system.NotificationIcon.sprite.name);
            var sound = Camera.main.GetComponentInChildren<AudioSource>();
            Assert.Equal("LoadingComplete", sound.clip.name);
            Assert.Equal(1.5f, sound.pitch);
            Assert.Equal(0.25f, sound.volume, 3);

            EngineHost.RunFrames(30);
            Assert.Equal(1f, system.NotificationCanvasGroup.alpha);
            Assert.Equal(new Vector2(-10f, -10f), PanelPosition(system));

            EngineHost.RunFrames(140);
            Assert.Equal(1f, system.NotificationCanvasGroup.alpha);

            EngineHost.RunFrames(40);
            Assert.Equal(0f, system.NotificationCanvasGroup.alpha);
            Assert.Equal(new Vector2(-10f, 75f), PanelPosition(system));
        }
    }

    // A new notification cuts the shown one short: its hold and tween out no longer run.
    [Fact]
    public void NewNotificationReplacesTheShownOne()
    {
        using (new World())
        {
            var system = BootToTitleWithNotifications();

            system.Notify("OnLevelUnlocked");
            EngineHost.RunFrames(20);
            system.Notify("OnJoystickConnected");
            Assert.Equal("PLAYER 2", system.NotificationText.text);

            // The first one's tween out would be half done by now; the second is still held.
            EngineHost.RunFrames(170);
            Assert.Equal(1f, system.NotificationCanvasGroup.alpha);
            EngineHost.RunFrames(40);
            Assert.Equal(0f, system.NotificationCanvasGroup.alpha);
        }
    }

    // The panel survives scene loads; a second one (from a scene loaded again) removes itself.
    [Fact]
    public void SecondNotificationSystemDestroysItself()
    {
        using (new World())
        {
            var system = BootToTitleWithNotifications();

            var second = CreateNotificationSystem();
            EngineHost.RunFrame();

            Assert.True(second == null);
            Assert.Same(system, NotificationSystem.Instance);
        }
    }

    /// <summary>The message box as a scene holds it: a message panel with a close button and a question panel with
    /// Yes and No.</summary>
    private static MessageMgr CreateMessageMgr(out Button yes, out Button close)
    {
        var go = new GameObject("MessageMgr");
        go.SetActive(false);
        var mgr = go.AddComponent<MessageMgr>();
        var message = Boot.Add<CanvasGroup>("MessageUI", go.transform).gameObject;
        var ask = Boot.Add<CanvasGroup>("AskUI", go.transform).gameObject;
        close = Boot.Add<Button>("Close", message.transform);
        close.onClick.AddListener(mgr.OnClose);
        var dummy = Boot.Add<Selectable>("AskDummy", ask.transform);
        yes = Boot.Add<Button>("Yes", ask.transform);
        var no = Boot.Add<Button>("No", ask.transform);
        dummy.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = yes };
        yes.onClick.AddListener(mgr.OnYes);
        no.onClick.AddListener(mgr.OnNo);
        message.SetActive(false);
        ask.SetActive(false);
        Boot.Set(mgr, "m_MessageUI", message);
        Boot.Set(mgr, "m_AskUI", ask);
        Boot.Set(mgr, "m_MessageText", Boot.Add<Text>("MessageText", message.transform));
        Boot.Set(mgr, "m_AskText", Boot.Add<Text>("AskText", ask.transform));
        Boot.Set(mgr, "m_AskDummySelector", dummy);
        Boot.Set(mgr, "m_ConfirmSound", "LoadingComplete");
        Boot.Set(mgr, "m_CancelSound", "LoadingComplete");
        go.SetActive(true);
        EngineHost.RunFrame();
        return mgr;
    }

    private static void Press(KeyCode key)
    {
        Rewired.ReInput.Host.PressKey(key);
        EngineHost.RunFrame();
        Rewired.ReInput.Host.ReleaseKey(key);
        EngineHost.RunFrame();
    }

    // A message shows its text and OK (confirm) runs the action given with it, once, after closing; so does
    // its close button.
    [Fact]
    public void MessageOkRunsTheGivenAction()
    {
        using (new World())
        {
            Boot.CreatePreLoadScene();
            Assert.True(Boot.RunToTitle());
            var mgr = CreateMessageMgr(out _, out Button close);
            Assert.Same(mgr, MessageMgr.Ins);
            Assert.False(mgr.IsShow());

            int runs = 0;
            bool shownWhenRun = true;
            mgr.ShowMessageKey("Cross-Name", () => { runs++; shownWhenRun = mgr.IsShow(); }, " failed");
            Assert.True(mgr.IsShow());
            Assert.Equal("Cross failed", Boot.Get<Text>(mgr, "m_MessageText").text);

            Press(KeyCode.Return);

            Assert.Equal(1, runs);
            Assert.False(shownWhenRun);
            Assert.False(mgr.IsShow());

            mgr.ShowMessageKey("Cross-Name", () => runs++);
            TitleScene.Click(close);
            Assert.Equal(2, runs);
            Assert.False(mgr.IsShow());
        }
    }

    // The invite question selects Yes; confirming it joins the invited room (loads the online lobby)
    // and gives the input module back its own fallback selection.
    [Fact]
    public void InviteQuestionYesJoinsTheInvitedRoom()
    {
        using (new World())
        {
            Boot.CreatePreLoadScene();
            Assert.True(Boot.RunToTitle());
            var module = EventSystem.current.gameObject.AddComponent<RewiredStandaloneInputModule>();
            module.submitButton = "UIConfirm";
            var fallback = Boot.Add<Button>("MenuFallback").gameObject;
            module.DummySelectable = fallback;
            var lobby = Boot.Add<SteamLobbyController>("SteamLobbyController");
            Boot.Set(lobby, "FContent", "2,MyRoom");
            var mgr = CreateMessageMgr(out Button yes, out _);

            Assert.True(mgr.ShowInviteAsk());
            Assert.Same(yes.gameObject, EventSystem.current.currentSelectedGameObject);

            Press(KeyCode.Return);

            Assert.False(mgr.IsShow());
            Assert.Same(fallback, module.DummySelectable);
            Assert.Equal(SceneLoadingManager.SceneState.FadingOut, SceneLoadingManager.Instance.LoadingState);
            // While a scene loads no question is asked.
            Assert.False(mgr.ChkCanShowInviteAsk());
        }
    }
}
