// The main menu's prefabs and assets: the modal question panel, the characters of the class select, and the
// orb pool of the menu's decorative orb drop.
using Peglin;
using Peglin.ClassSystem;
using PeglinUI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal sealed partial class GameAssets
    {
        public GameObject ModalPanelPrefab;
        public CharacterSelectPeglin[] CharacterSelectPrefabs;
        public OrbPool MenuOrbPool;

        partial void CreateMenuPrefabs()
        {
            ModalPanelPrefab = Make.Prefab("ModalPanel", go =>
            {
                go.AddComponent<RectTransform>();
                Make.Add<ModalPanel>(go, "_messageText", Ui.Text("ModalMessage", go.transform),
                    "_yesButton", Ui.Button("ModalYes", go.transform, "Yes"), "_noButton", Ui.Button("ModalNo", go.transform, "No"));
            });
            CharacterSelectPrefabs = new[] { CharacterSelect(Class.Peglin), CharacterSelect(Class.Balladin), CharacterSelect(Class.Roundrel) };
            MenuOrbPool = Make.Asset<OrbPool>("MainMenuOrbPool", "AvailableOrbs", Orbs.ToArray());
        }

        /// <summary>A selectable character: walks (bool moving) and drops an orb (trigger drop_orb, whose clip raises the action and the end).</summary>
        private static CharacterSelectPeglin CharacterSelect(Class characterClass)
        {
            RuntimeAnimatorController controller = Art.Controller("CharacterSelect").BoolState("moving")
                .State("drop_orb", 0.5f, (0.25f, "AnimationAction"), (0.5f, "AnimationFinished"));
            return Make.Prefab(characterClass.ToString(), go =>
            {
                Make.Add<CharacterSelectPeglin>(go, "characterClass", characterClass);
                GameObject body = Make.Go("Body", go.transform);
                Make.Add<SpriteRenderer>(body, "sprite", Art.Sprite(characterClass + "_sprite"));
                Make.Add<Animator>(body, "runtimeAnimatorController", controller);
                Make.Add<AnimationEventBroadcaster>(body);
            }).GetComponent<CharacterSelectPeglin>();
        }
    }
}
