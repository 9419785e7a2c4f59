/*
 * Lays out the selectable characters on the main menu and keeps them in step with the background
 * orb drops. Start spawns one instance per prefab in a row, then selects the first one's class and
 * reports it through OnSelectedClassChanged. While the component is enabled, each drop position
 * chosen by MainMenuRandomOrbDrop sends the nearest unlocked character walking to it. Each drop
 * request makes that nearest character play its orb-drop animation. Both lookups use the instance
 * list filled in Start.
 */
using System.Collections;
using System.Collections.Generic;
using Peglin.ClassSystem;
using UnityEngine;

namespace PeglinUI.MainMenu
{
    public class CharacterSelectController : MonoBehaviour
    {
        /// <summary>
        /// Signature of the selection-changed callback; listeners such as the cruciball level
        /// selector subscribe to read the new class.
        /// </summary>
        public delegate void SelectedClassChanged(Class newClass);

        /// <summary>
        /// Horizontal gap in world units between spawned characters; with 3, the instance at index
        /// 2 is shifted 6 units right.
        /// </summary>
        public float initialSpacing = 3.0f;

        public CharacterSelectPeglin[] characterSelectPrefabs;
        List<CharacterSelectPeglin> _characterSelectInstances;

        public Class currentlySelectedClass;

        /// <summary>
        /// Starts as an empty lambda so invoking it is valid even with no subscribers.
        /// </summary>
        public SelectedClassChanged OnSelectedClassChanged = (newClass) => { };

        void OnEnable()
        {
            MainMenuRandomOrbDrop.OnNextDropPosChosen += ChooseCharacterToMove;
            MainMenuRandomOrbDrop.OnPachinkoBallDropRequest += TellCharacterToDropOrb;
        }

        void OnDisable()
        {
            MainMenuRandomOrbDrop.OnNextDropPosChosen -= ChooseCharacterToMove;
            MainMenuRandomOrbDrop.OnPachinkoBallDropRequest -= TellCharacterToDropOrb;
        }

        /// <summary>
        /// Runs as a coroutine so the first selection event can be deferred until the end of the
        /// first frame.
        /// </summary>
        private IEnumerator Start()
        {
            //populate list of instances
            _characterSelectInstances = new List<CharacterSelectPeglin>();

            for (int i = 0; i < characterSelectPrefabs.Length; i++)
            {
                CharacterSelectPeglin csp = characterSelectPrefabs[i];
                // Parents each instance to this object, then shifts it right by its index times
                // the spacing.
                GameObject newPeg = Instantiate(csp.gameObject, transform);
                newPeg.transform.position += Vector3.right * (initialSpacing * i);
                CharacterSelectPeglin cspInstance = newPeg.GetComponent<CharacterSelectPeglin>();
                // Every spawned instance is marked unlocked here, so FindClosestPeglin never skips
                // any of them.
                cspInstance.unlocked = true;
                _characterSelectInstances.Add(cspInstance);
            }

            // Defers the selection event until the end of the frame, after this frame's Start
            // calls have run.
            yield return new WaitForEndOfFrame();
            // Needs at least one prefab; an empty array makes index 0 throw here.
            currentlySelectedClass = _characterSelectInstances[0].characterClass;
            OnSelectedClassChanged?.Invoke(currentlySelectedClass);
        }

        void ChooseCharacterToMove(Vector2 pos)
        {
            CharacterSelectPeglin closestPeglin = FindClosestPeglin(pos);
            if (closestPeglin != null)
            {
                closestPeglin.MoveToPoint(pos);
            }
        }

        /// <summary>
        /// Linear scan for the unlocked instance nearest to pos; returns null if the list is empty
        /// or none is unlocked.
        /// </summary>
        CharacterSelectPeglin FindClosestPeglin(Vector2 pos)
        {
            float currentClosestDist = float.MaxValue;
            CharacterSelectPeglin closestPeglin = null;

            foreach (CharacterSelectPeglin csp in _characterSelectInstances)
            {
                // The Vector2 is widened with z = 0, so the character's z offset also counts
                // toward the distance.
                float dist = (csp.transform.position - (Vector3) pos).magnitude;
                // Strict less-than keeps the earlier instance on an exact tie.
                if (csp.unlocked && dist < currentClosestDist)
                {
                    currentClosestDist = dist;
                    closestPeglin = csp;
                }
            }

            return closestPeglin;
        }

        /// <summary>
        /// Uses the same nearest-character rule as moves, so the character sent to a drop position
        /// is the one asked to drop the orb.
        /// </summary>
        void TellCharacterToDropOrb(Vector2 pos)
        {
            CharacterSelectPeglin closestPeglin = FindClosestPeglin(pos);
            if (closestPeglin != null)
            {
                closestPeglin.PlayDropOrbAnim();
            }
        }
    }
}
