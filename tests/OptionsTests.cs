// The main menu's options: each setting changed, applied, accepted or cancelled, and kept in PlayerPrefs.
using Host;
using I2.Loc;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class OptionsTests : GameTest
    {
        /// <summary>
        /// Starts the game, waits for the menu and opens the options panel; it is called again to
        /// restart the game.
        /// </summary>
        private void OpenOptions()
        {
            Start();
            Session.Wait(0.1f);
            Session.Click("OptionsButton");
        }

        /// <summary>
        /// Throws if the control is not shown, as Find then returns null.
        /// </summary>
        private static T Control<T>(string name) where T : Component => Session.Find(name).GetComponent<T>();

        [Fact]
        public void AcceptedOptionsAreShownAgainAfterARestart()
        {
            OpenOptions();
            Session.Click("NextLanguage");
            Session.Click("ClickToAimToggle");
            Session.Click("WindowedToggle");
            // One step back from the resolution the test restores at the end, 1920 x 1080, is
            // expected to be 1280 x 720.
            Session.Click("PreviousResolution");
            Session.Click("VsyncToggle");
            Session.Drag("FPSSlider", 45f);
            Session.Drag("ScreenshakeSlider", 0.35f);
            Session.Click("AcceptButton");
            // Accept applies the settings and closes the panel.
            Assert.Null(Session.Find("OptionsPanel"));
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Equal(1280, Screen.width);
            Assert.Equal("Deutsch", LocalizationManager.CurrentLanguage);
            Assert.True(ControllerInputManager.RequireConfirmationToFireSetting);

            // The second OpenOptions restarts the game in this test's data folder, where the
            // accepted settings were saved.
            Application.DataPath = DataDir;
            OpenOptions();

            Assert.Equal("Deutsch", Control<TMP_Text>("LanguageName").text);
            Assert.True(Control<Toggle>("ClickToAimToggle").isOn);
            Assert.True(Control<Toggle>("WindowedToggle").isOn);
            Assert.Equal("1280 x 720", Control<TMP_Text>("ResolutionLabel").text);
            Assert.Equal(0.35f, Control<Slider>("ScreenshakeSlider").value);
            // A slider value of 0.35 is shown as 35%.
            Assert.Equal("35%", Control<TMP_Text>("ScreenshakeValue").text);
            Assert.Equal((45f, "45"), (Control<Slider>("FPSSlider").value, Control<TMP_Text>("CurrentFPS").text));
            Assert.Empty(Debug.Errors);
            // Screen state outlives the test, so it is put back for the tests after it.
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        }

        [Fact]
        public void SettingsLoadDefaultsAndApplyKeepsWhatCancelReverts()
        {
            OpenOptions();
            SettingsManager settings = SettingsManager.Instance;
            // A fresh data folder gives the default settings.
            Assert.True(settings.Vsync && !settings.ClickToAim && settings.SpeedupToggle);
            Assert.Equal(60, settings.TargetFramerate);
            Assert.Equal(1.5f, settings.SpeedupLevel);
            Assert.Equal(0.8f, PlayerPrefs.GetFloat("ScreenshakeIntensity"));

            Session.Click("VsyncToggle");
            Control<Slider>("FPSSlider").value = 45f;
            settings.SpeedupLevel = 2f;
            Session.Click("ApplyButton");
            // Apply pushes the frame rate and vsync to the engine and writes the speedup level to
            // PlayerPrefs.
            Assert.Equal(45, Application.targetFrameRate);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(2f, PlayerPrefs.GetFloat("SpeedupLevel"));

            Session.Click("VsyncToggle");
            Control<Slider>("FPSSlider").value = 30f;
            Control<Slider>("ScreenshakeSlider").value = 0f;
            Session.Click("NextLanguage");
            // The language changes at once, before any accept, and Cancel undoes it.
            Assert.Equal("Deutsch", LocalizationManager.CurrentLanguage);
            settings.SpeedupLevel = 3f;
            // Cancel returns every field changed after Apply to the applied values, not to the
            // defaults: vsync stays off and the rate stays 45.
            Session.Click("CancelButton");

            Assert.False(settings.Vsync);
            Assert.Equal(45, settings.TargetFramerate);
            Assert.Equal(0.8f, settings.ScreenshakeInstensity);
            Assert.Equal(2f, settings.SpeedupLevel);
            Assert.Equal("English", LocalizationManager.CurrentLanguage);
            Session.Click("OptionsButton");
            // Reopened, the controls show the applied values.
            Assert.False(Control<Toggle>("VsyncToggle").isOn);
            Assert.Equal(45f, Control<Slider>("FPSSlider").value);
            Assert.Empty(Debug.Errors);
        }
    }
}
