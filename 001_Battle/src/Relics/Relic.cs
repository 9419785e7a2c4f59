// A relic asset: its effect, icon, localisation terms, use sound, and a countdown widget it can show on an enemy.
using UnityEngine;

namespace Relics
{
    [CreateAssetMenu(fileName = "NewRelic", menuName = "Relics/Relic")]
    public class Relic : ScriptableObject
    {
        public RelicEffect effect;
        public Sprite sprite;

        /// <summary>
        /// I2 terms for the relic's name and description.
        /// </summary>
        public string nameKey;
        public string descKey;

        /// <summary>
        /// Played when the relic is used; may be null.
        /// </summary>
        public AudioClip useSfx;

        [Tooltip("Countdown widget spawned over an enemy by SpawnCounter; none is shown when empty.")]
        [SerializeField] private GameObject _counterPrefab;

        [System.NonSerialized] private GameObject _counter;

        /// <summary>
        /// Shows the relic's countdown widget under parent at localPos. The relic is a shared asset,
        /// so it keeps one widget: a new spawn replaces the previous one.
        /// </summary>
        public void SpawnCounter(Vector3 localPos, Transform parent)
        {
            HideCounter();
            if (_counterPrefab == null)
            {
                return;
            }

            _counter = Instantiate(_counterPrefab, parent);
            _counter.transform.localPosition = localPos;
        }

        public void HideCounter()
        {
            if (_counter != null)
            {
                Destroy(_counter);
            }

            _counter = null;
        }
    }
}
