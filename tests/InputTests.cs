// Controller support: the input type follows the device last used, button prompts show its icons, the stick aims,
// and menus hand a controller their selection.
using Host;
using Rewired;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class InputTests : GameTest
    {
        /// <summary>
        /// Null until something selects an object, which the menu test relies on.
        /// </summary>
        private static GameObject Selected => EventSystem.current.currentSelectedGameObject;

        private static Image Prompt(string name) => Session.Find(name).GetComponent<Image>();

        [Fact]
        public void TheStickTakesOverAimingPromptsAndThePauseMenu()
        {
            Start();
            // Uses the battle setup from PauseTests; before any controller input the discard
            // prompt shows the keyboard sprite.
            PachinkoBall ball = PauseTests.Battle(Session, GameAssets.Current.EasyBattles[0]);
            Assert.Equal("discard_key", Prompt("DiscardPrompt").sprite.name);
            Vector2 aim = ball.aimVector;
            // One stick push makes the controller the primary input, moves the aim and swaps the
            // prompt to the controller sprite.
            Session.Action("Horizontal", -1f);
            Assert.Equal(InputType.Controller, ControllerInputManager.primaryInputType);
            Assert.NotEqual(aim, ball.aimVector);
            Assert.Equal("discard_xbox", Prompt("DiscardPrompt").sprite.name);

            Session.Action("Pause");
            // With a controller, the pause menu shows the resume prompt image instead of the
            // ResumeKey text, and selects the music slider on opening.
            Assert.True(Prompt("ResumePrompt").enabled && Session.Find("ResumeKey") == null);
            Assert.Equal("BGMSlider", Selected.name);
            Session.Action("MenuTabRight");
            // Tabbing right replaces the sound tab with the game tab and its left-tab prompt,
            // selecting the tab's first button.
            Assert.True(Session.Find("MainMenuButton") != null && Session.Find("BGMSlider") == null && Session.Find("TabLeftPrompt") != null);
            Assert.Equal("MainMenuButton", Selected.name);
            Session.Action("UIVertical", -1f);
            // Two steps down from MainMenuButton reach QuitGameButton.
            Session.Action("UIVertical", -1f);
            Assert.Equal("QuitGameButton", Selected.name);
            EventSystem.current.SetSelectedGameObject(Session.Find("OptionsButton"));
            // Submitting the options button moves the selection into the options panel, to the
            // vsync toggle.
            Session.Action("UISubmit");
            Assert.Equal("VsyncToggle", Selected.name);
            EventSystem.current.SetSelectedGameObject(Session.Find("ClickToAimToggle"));
            // Selecting the click-to-aim toggle is expected to leave the options scrollbar at 0.
            Assert.Equal(0f, Session.Find("OptionsScrollbar").GetComponent<Scrollbar>().value);
            // Cancelling the options hands the selection back to the button that opened them.
            PointerInput.Submit(Session.Find("CancelButton"));
            Assert.Equal("OptionsButton", Selected.name);

            Session.Click("SoundTab");
            // A mouse click switches back to mouse input, which hides the prompt image, shows the
            // Esc key text and drops the tab prompt.
            Assert.Equal(InputType.Mouse, ControllerInputManager.primaryInputType);
            Assert.True(!Prompt("ResumePrompt").enabled && Session.Find("ResumeKey").GetComponent<TMP_Text>().text == "Esc");
            Assert.Null(Session.Find("TabLeftPrompt"));
            Session.Key("A");
            // A key press then gives keyboard input, whose resume prompt is an image again, with
            // the keyboard sprite.
            Assert.Equal(InputType.Keyboard, ControllerInputManager.primaryInputType);
            Assert.True(Prompt("ResumePrompt").enabled && Prompt("ResumePrompt").sprite.name == "back_key");
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void MenusSelectAButtonForTheControllerAndShowTheSelectedRelic()
        {
            Start();
            Session.Wait(0.5f);
            // The menu selects nothing until a controller navigates.
            Assert.Null(Selected);
            Session.Action("UIVertical", -1f);
            Assert.Equal("PlayButton", Selected.name);
            EventSystem.current.SetSelectedGameObject(null);
            // Horizontal input with nothing selected also selects PlayButton, and Show marks the
            // selection.
            Session.Action("UIHorizontal", 1f);
            Assert.Equal("PlayButton", Selected.name);
            Assert.Contains("[button] PlayButton (selected)", Session.Show());

            // Down to the options, submitted; up from its buttons to the language picker, which takes left and right; a slider steps its value.
            Session.Action("UIVertical", -1f);
            Session.Action("UISubmit");
            EventSystem.current.SetSelectedGameObject(Session.Find("PreviousLanguage"));
            Session.Action("UIVertical", 1f);
            Session.Action("UIHorizontal", 1f);
            // From English, one step right is expected to give Deutsch while the picker keeps the
            // selection.
            Assert.Equal(("Language", "Deutsch"), (Selected.name, I2.Loc.LocalizationManager.CurrentLanguage));
            EventSystem.current.SetSelectedGameObject(Session.Find("ScreenshakeSlider"));
            Session.Action("UIHorizontal", -1f);
            // From the default 0.8 checked in OptionsTests, one step left gives 0.7, compared to
            // three decimals.
            Assert.Equal(0.7f, Session.Find("ScreenshakeSlider").GetComponent<Slider>().value, 3);
            Session.Click("CancelButton");

            Session.Click("PlayButton");
            Session.Wait(3f);
            EventSystem.current.SetSelectedGameObject(Session.Find("PreviousClass"));
            Session.Action("UIVertical", 1f);
            Session.Action("UIHorizontal", 1f);
            // The class picker, reached the same way, moves off the default Peglin.
            Assert.NotEqual("Peglin", Session.Find("ClassName").GetComponent<TMP_Text>().text);
            Session.Click("StartRunButton");
            Session.Wait(2.5f);
            Session.Action("UIVertical", -1f);
            Assert.Equal("Relic0", Selected.name);
            // On the relic choice, down selects the first relic and Show includes that relic's
            // name.
            Assert.Contains(Session.Find("Relic0").GetComponent<RelicIcon>().relic.name, Session.Show());
            Assert.Empty(Debug.Errors);
        }

        [Fact]
        public void TheInputTypeChangesOnceForEachNewDevice()
        {
            Start();
            int changes = 0;
            ControllerInputManager.OnInputTypeChanged += () => changes++;
            Player player = ReInput.players.GetPlayer(0);
            // The repeated Joystick is not a new device, so only the first Joystick, the Keyboard
            // and the Mouse count: 3 changes.
            foreach (ControllerType device in new[] { ControllerType.Joystick, ControllerType.Joystick, ControllerType.Keyboard, ControllerType.Mouse })
            {
                player.SetLastActiveController(device);
                Session.Wait(0.1f);
            }
            Assert.Equal(3, changes);
            Assert.Equal(InputType.Mouse, ControllerInputManager.primaryInputType);
            ControllerInputManager.RequireConfirmationToFireSetting = true;
            // With the setting on, confirmation to fire applies while the mouse is the last device
            // but not after the keyboard.
            Assert.True(ControllerInputManager.RequireConfirmationToFire);
            player.SetLastActiveController(ControllerType.Keyboard);
            Session.Wait(0.1f);
            Assert.False(ControllerInputManager.RequireConfirmationToFire);
            Assert.Empty(Debug.Errors);
        }
    }
}
