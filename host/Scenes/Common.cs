// Builders shared by several scenes: the pause menu with its options sub-menu, the UI sounds of buttons and the
// controller button prompts.
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>
        /// The pause menu on a canvas: the Pause action (or the pause button) shows its panel and stops time. Its tabs
        /// hold the sound settings (volumes, click-to-aim, pause on focus loss) and the way out (main menu, abandon the
        /// run, quit); the options open over it as a sub-menu. As a sub-menu of another menu it holds the sound
        /// settings only, shown by Pause (or when the game loses focus) and closed by Resume.
        /// </summary>
        private static PauseMenu PauseMenu(Transform canvas, bool subMenu = false)
        {
            GameObject panel = Ui.Panel("PausePanel", canvas, false);
            PauseMenu pause = Make.Add<PauseMenu>(canvas.gameObject, "_isSubMenu", subMenu, "_pausePanel", panel);
            Button resume = Sounds(Ui.Button("ResumeButton", panel.transform, subMenu ? "Back" : "Resume", pause, "Resume"), ButtonSfx.Back);
            Prompt("ResumePrompt", resume.transform, "back", Ui.Text("ResumeKey", resume.transform, "Esc"));

            GameObject sound = Ui.Panel("SoundSettings", panel.transform);
            sound.AddComponent<Image>();
            Slider bgm = Ui.Slider("BGMSlider", sound.transform, 0f, 2f, 1f);
            Ui.OnChanged(bgm.onValueChanged, pause, "UpdateBGMVol");
            Slider sfx = Ui.Slider("SFXSlider", sound.transform, 0f, 2f, 1f);
            Ui.OnChanged(sfx.onValueChanged, pause, "UpdateSFXVol");
            Toggle clickToFire = Ui.Toggle("ClickToFireToggle", sound.transform, "Click to aim");
            Ui.OnChanged(clickToFire.onValueChanged, pause, "ToggleClickToFire");
            Ui.OnChanged(Ui.Toggle("FocusPauseToggle", sound.transform, "Pause when in background", true).onValueChanged, pause, "ToggleFocusPause");
            Make.Set(pause, "_bgmSlider", bgm, "_sfxSlider", sfx, "_clickToAimToggle", clickToFire);
            if (subMenu) return pause;

            Sounds(Ui.Button("PauseButton", canvas, "Pause", pause, "Pause"));
            GameObject options = Options(canvas);
            Button open = Sounds(Ui.Button("OptionsButton", panel.transform, "Options", options, "SetActive", true), ButtonSfx.Open);
            Make.Add<SubMenuControllerConnection>(options, "prevMenuToHide", panel, "firstActiveInMenu", options.GetComponentInChildren<Toggle>(true).gameObject,
                "setActiveOnReturn", open.gameObject);

            GameObject leave = Ui.Panel("GameMenu", panel.transform);
            leave.AddComponent<Image>();
            Sounds(Ui.Button("MainMenuButton", leave.transform, "Main menu", pause, "QuitToMenu"));
            Sounds(Ui.Button("AbandonRunButton", leave.transform, "Abandon run", pause, "AbandonRun"));
            Sounds(Ui.Button("QuitGameButton", leave.transform, "Quit game", pause, "QuitToDesktop"));

            Tab Tab(string name, GameObject content)
            {
                Button button = Sounds(Ui.Button(name, panel.transform, name.Replace("Tab", "")));
                return new Tab { TabButton = button, TabBackground = button.GetComponent<Image>(), TabContentBackground = content.GetComponent<Image>(), TabContent = content };
            }
            Make.Add<TabManager>(panel, "tabs", new[] { Tab("SoundTab", sound), Tab("GameTab", leave) }, "enabledColor", Color.white, "disabledColor", Color.grey,
                "leftBumperIcon", Prompt("TabLeftPrompt", panel.transform, "tab_left").gameObject, "rightBumperIcon", Prompt("TabRightPrompt", panel.transform, "tab_right").gameObject);
            return pause;
        }

        /// <summary>The button's click sound (its kind of sound) and hover sound, which UIAudioManager plays.</summary>
        private static Button Sounds(Button button, ButtonSfx sfx = ButtonSfx.Click)
        {
            Make.Add<UIButtonClickEventDispatcher>(button.gameObject, "buttonSfx", sfx);
            button.gameObject.AddComponent<ButtonHandleHover>();
            return button;
        }

        /// <summary>The UI sound player: clicks on one source, hover notes on the one it pitches.</summary>
        private static void UiAudio(Transform parent)
        {
            GameObject go = Make.Go("UIAudioManager", parent);
            Make.Add<UIAudioManager>(go, "uiSfx", GameAssets.Current.UiSfx, "_uiAudioSource", Make.Add<AudioSource>(go), "_pitchableAudioSource", go.AddComponent<AudioSource>());
        }

        /// <summary>A button prompt: the input button's icon for the input in use (key, or the pad's button), or the mouse text.</summary>
        private static Image Prompt(string name, Transform parent, string button, TMP_Text mouseText = null)
        {
            ControllerIconMapping icons = Make.Asset<ControllerIconMapping>(button + "_icons", "keyboardIcon", Art.Sprite(button + "_key"),
                "keyboardIconPressed", Art.Sprite(button + "_key_pressed"), "psIcon", Art.Sprite(button + "_ps"), "psIconPressed", Art.Sprite(button + "_ps_pressed"),
                "xboxIcon", Art.Sprite(button + "_xbox"), "xboxIconPressed", Art.Sprite(button + "_xbox_pressed"),
                "switchIcon", Art.Sprite(button + "_switch"), "switchIconPressed", Art.Sprite(button + "_switch_pressed"));
            Image image = Ui.Image(name, parent);
            Make.Add<ButtonGraphicMapper>(image.gameObject, "_controllerIconMapping", icons, "_mouseText", mouseText);
            return image;
        }
    }
}
