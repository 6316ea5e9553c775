/*
 * Tests the title scene's control options page and the input manager behind it. They cover key
 * remapping with apply, discard and reset, sharing joysticks among players, counting joysticks
 * plugged in before start, and action glyphs that follow the device in use. Every test opens a
 * fresh World, and most reach the control menu through OpenControlPage. Input is driven through
 * ReInput.Host, with EngineHost.RunFrame letting the game see each press or release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ControlsTests
{
    /// <summary>
    /// Forces the title state machine into the option menu, then clicks the OptionControl button.
    /// The assert makes sure each test starts from the control menu. The caller disposes the
    /// returned scene.
    /// </summary>
    private static TitleScene OpenControlPage()
    {
        var title = TitleScene.Create();
        title.Fsm.TransitionToState(title.OptionMenu);
        TitleScene.Click(title.Part<Button>("OptionControl"));
        Assert.Same(title.ControlMenu, title.Fsm.CurrState);
        return title;
    }

    /// <summary>
    /// A press and a release, each followed by one frame so the game sees both edges. After it the
    /// key is up again, so the next Tap is a fresh press.
    /// </summary>
    private static void Tap(KeyCode key)
    {
        ReInput.Host.PressKey(key);
        EngineHost.RunFrame();
        ReInput.Host.ReleaseKey(key);
        EngineHost.RunFrame();
    }

    /// <summary>
    /// Reads the Text named after the remapper plus "Text", for example "P0Up" gives "P0UpText".
    /// </summary>
    private static string Shown(TitleScene title, string remapper) { return title.Part<Text>(remapper + "Text").text; }

    // A remapped key drives the action; Apply stores the bindings; leaving without applying restores them.
    [Fact]
    public void RemapKeyboardActionApplyAndDiscard()
    {
        using (new World())
        using (var title = OpenControlPage())
        {
            // The remapper for player 0's Up action. Its default key shows as "W".
            var up = title.Part<ActionRemapper>("P0Up");
            Assert.Equal("W", Shown(title, "P0Up"));

            // Clicking starts listening. The label switches to the localized wait prompt and the
            // menu becomes dirty before any key arrives.
            up.onInputFieldClicked();
            Assert.Equal(LocalizationManager.GetText("WaitKey"), Shown(title, "P0Up"));
            Assert.True(title.ControlMenu.IsOptionDirty);
            ReInput.Host.PressKey(KeyCode.T);
            EngineHost.RunFrame();
            Assert.Equal("T", Shown(title, "P0Up"));
            // This second frame, with T still held, is the one in which the remapped key drives
            // player 0's Vertical action.
            EngineHost.RunFrame();
            Assert.True(ReInput.players.GetPlayer(0).GetButtonDown("Vertical"));
            ReInput.Host.ReleaseKey(KeyCode.T);
            EngineHost.RunFrame();
            // W was replaced by T, so holding W no longer drives Vertical.
            ReInput.Host.PressKey(KeyCode.W);
            EngineHost.RunFrame();
            Assert.False(ReInput.players.GetPlayer(0).GetButton("Vertical"));
            ReInput.Host.ReleaseKey(KeyCode.W);

            // Apply clears the dirty flag and writes the bindings to RewiredUserData.txt, where T
            // is stored tab-separated next to Positive.
            TitleScene.Click(title.Part<Button>("ControlApply"));
            Assert.False(title.ControlMenu.IsOptionDirty);
            Assert.Contains("\tT\tPositive", File.ReadAllText(Path.Combine(Application.persistentDataPath, "RewiredUserData.txt")));

            // An unapplied edit: back asks first, discarding reloads the stored bindings and leaves.
            up.onInputFieldClicked();
            Tap(KeyCode.Y);
            Assert.Equal("Y", Shown(title, "P0Up"));
            // Cancelling with an unapplied edit keeps the control menu and shows the warning
            // canvas instead of leaving.
            TitleScene.Press("UICancel");
            Assert.True(title.Part<Canvas>("WarningCanvas").enabled);
            Assert.Same(title.ControlMenu, title.Fsm.CurrState);
            // Discarding leaves to the option menu and reloads the applied T, not the default W.
            TitleScene.Click(title.Part<Button>("ControlDiscardChanges"));
            Assert.Same(title.OptionMenu, title.Fsm.CurrState);
            Assert.Equal("T", Shown(title, "P0Up"));
        }
    }

    // Only one remapper listens (a new one cancels the old), listening times out, Reset restores default keys.
    [Fact]
    public void OneRemapperListensTimeoutAndReset()
    {
        using (new World())
        using (var title = OpenControlPage())
        {
            title.Part<ActionRemapper>("P1Up").onInputFieldClicked();
            // Opening P1Left cancels P1Up's listening, so P1Up shows its key again and the tapped
            // G goes only to P1Left.
            title.Part<ActionRemapper>("P1Left").onInputFieldClicked();
            Assert.Equal("Up Arrow", Shown(title, "P1Up"));
            Tap(KeyCode.G);
            Assert.Equal("G", Shown(title, "P1Left"));
            Assert.Equal("Up Arrow", Shown(title, "P1Up"));

            title.Part<ActionRemapper>("P1Down").onInputFieldClicked();
            // No key arrives during these frames, so listening ends and the old key stays.
            EngineHost.RunFrames(160);
            Assert.Equal("Down Arrow", Shown(title, "P1Down"));

            TitleScene.Click(title.Part<Button>("ControlApply"));
            // Reset after applying G restores the default keys and marks the menu dirty.
            TitleScene.Click(title.Part<Button>("ControlReset"));
            Assert.True(title.ControlMenu.IsOptionDirty);
            Assert.Equal("Left Arrow", Shown(title, "P1Left"));
            TitleScene.Click(title.Part<Button>("ControlApply"));
            // Once the defaults are applied, Reset changes nothing and the menu stays clean.
            TitleScene.Click(title.Part<Button>("ControlReset"));
            Assert.False(title.ControlMenu.IsOptionDirty);
        }
    }

    // The controller button switches a player between keyboard and a free joystick; joysticks are handed out
    // on connect and taken back on disconnect; with none free the allocation fails and the player keeps the keyboard.
    [Fact]
    public void SwitchPlayersBetweenKeyboardAndJoystick()
    {
        using (new World())
        using (var title = OpenControlPage())
        {
            // Counts failed allocations. The handler is removed in finally so this static event
            // holds nothing after the test.
            int failures = 0;
            Action onFailed = () => failures++;
            InputControlManager.OnAllocateJoystickFailed += onFailed;
            try
            {
                var input = InputControlManager.Instance;
                // A joystick connected with no player named goes to the idle list.
                ReInput.Host.ConnectJoystick(7, "Pad");
                Assert.Equal(new[] { 7 }, input.IdleJoystickIds);

                // Player 1 takes the only idle joystick, 7, and its panel switches to the joystick
                // set.
                title.PlayerSets[1].OnControllerTypePressed();
                Assert.Equal(7, input.GetPlayerInputSet(1).JoystickId);
                Assert.True(ReInput.players.GetPlayer(1).controllers.ContainsController(ControllerType.Joystick, 7));
                Assert.True(title.Part<RectTransform>("P1JoystickSet").gameObject.activeSelf);
                Assert.False(title.Part<RectTransform>("P1KeyboardSet").gameObject.activeSelf);

                // No joystick is free for player 2. The failure event fires once, a notification
                // shows, and the player keeps the keyboard.
                title.PlayerSets[2].OnControllerTypePressed();
                Assert.Equal(1, failures);
                Assert.Equal("No free controller.", title.Notifications.NotificationText.text);
                Assert.False(input.GetPlayerInputSet(2).IsUsingJoystick);
                Assert.True(title.Part<RectTransform>("P2KeyboardSet").gameObject.activeSelf);

                // Pressing again gives joystick 7 back to the idle list.
                title.PlayerSets[1].OnControllerTypePressed();
                Assert.False(input.GetPlayerInputSet(1).IsUsingJoystick);
                Assert.Equal(new[] { 7 }, input.IdleJoystickIds);
                Assert.True(title.Part<RectTransform>("P1KeyboardSet").gameObject.activeSelf);

                // The third argument gives joystick 8 to player 3 on connect, so the idle list is
                // unchanged. Disconnecting returns player 3 to the keyboard and leaves one
                // joystick.
                ReInput.Host.ConnectJoystick(8, "Pad", 3);
                Assert.Equal(8, input.GetPlayerInputSet(3).JoystickId);
                Assert.True(title.Part<RectTransform>("P3JoystickSet").gameObject.activeSelf);
                Assert.Equal(new[] { 7 }, input.IdleJoystickIds);
                ReInput.Host.DisconnectJoystick(8);
                Assert.False(input.GetPlayerInputSet(3).IsUsingJoystick);
                Assert.True(title.Part<RectTransform>("P3KeyboardSet").gameObject.activeSelf);
                Assert.Equal(1, input.NumOfJoysticks);
            }
            finally
            {
                InputControlManager.OnAllocateJoystickFailed -= onFailed;
            }
        }
    }

    // Joysticks plugged in before the game starts are counted: one held by a player is used by that player, a
    // free one waits to be handed out.
    [Fact]
    public void JoysticksConnectedBeforeStartAreCounted()
    {
        using (new World())
        {
            Boot.CreatePreLoadScene();
            // Both joysticks connect after the preload scene exists but before the run to the
            // title.
            ReInput.Host.ConnectJoystick(5, "Pad");
            ReInput.Host.ConnectJoystick(6, "Pad", 2);
            Assert.True(Boot.RunToTitle());
            var input = InputControlManager.Instance;
            Assert.Equal(2, input.NumOfJoysticks);
            Assert.Equal(6, input.GetPlayerInputSet(2).JoystickId);
            // Joystick 6 already belongs to player 2, so the free joystick 5 is handed to player
            // 1.
            Assert.True(input.AllocateJoystickForPlayer(1, out int id));
            Assert.Equal(5, id);
        }
    }

    // An action glyph shows the keyboard or joystick glyph of the device the player last used.
    [Fact]
    public void ActionGlyphFollowsLastActiveDevice()
    {
        using (new World())
        {
            Boot.CreatePreLoadScene();
            Assert.True(Boot.RunToTitle());
            NotificationTests.CreateMainCamera();
            var input = InputControlManager.Instance;
            var glyphData = new ActionGlyphData();
            var sprites = new Dictionary<string, Sprite>();
            // Every glyph field gets its own 1x1 sprite, so the assertions can tell them apart by
            // reference.
            foreach (string field in new[] { "m_KeyboardGlyph", "m_GeneralJoystickGlyph", "m_JoyConLeftGlyph", "m_JoyConRightGlyph" })
            {
                sprites[field] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
                Boot.Set(glyphData, field, sprites[field]);
            }
            Boot.Set(glyphData, "m_ActionId", RewiredConsts.Action.UIConfirm);
            var table = Boot.Get<ActionGlyphTable>(input, "m_PC_ActionGlyphData");
            Boot.Get<List<ActionGlyphData>>(table, "m_ActionGlyphTable").Add(glyphData);
            // Rebuilds the manager's lookup table from the PC data list so that the new UIConfirm
            // entry is found.
            Boot.Set(input, "m_ActionGlyphTable", table.GetTable());

            var go = new GameObject("ConfirmGlyph", typeof(RectTransform));
            // Kept inactive while ActionGlyph is added and given its action id, so its enable-time
            // setup already sees the id once the object is activated.
            go.SetActive(false);
            var glyph = go.AddComponent<ActionGlyph>();
            Boot.Set(glyph, "m_ActionId", RewiredConsts.Action.UIConfirm);
            go.SetActive(true);
            var image = go.GetComponent<Image>();
            Assert.Same(sprites["m_KeyboardGlyph"], image.sprite);

            // Taking a joystick after using the keyboard leaves the keyboard glyph until the joystick is used.
            Tap(KeyCode.W);
            // Giving player 0 a joystick does not change the glyph, because the keyboard was the
            // last device used.
            ReInput.Host.ConnectJoystick(4, "Pad", 0);
            Assert.Same(sprites["m_KeyboardGlyph"], image.sprite);
            // Only actually using the joystick switches to the general joystick glyph.
            ReInput.Host.SetActiveController(0, ControllerType.Joystick, 4);
            Assert.Same(sprites["m_GeneralJoystickGlyph"], image.sprite);
            Tap(KeyCode.W);
            Assert.Same(sprites["m_KeyboardGlyph"], image.sprite);
        }
    }
}
