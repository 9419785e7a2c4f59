// The upcoming-enemy preview: queues the battle's wave spawns by turn and shows the next few as icons, one popped per spawn.
using System.Collections.Generic;
using System.Linq;
using Battle.Enemies;
using PeglinUtils.Locators;
using UnityEngine;
using UnityEngine.UI;

namespace Battle
{
    public class EnemyInfoManager : MonoBehaviour
    {
        [Tooltip("Preview slots, nearest spawn first. When empty, the Images under the UpcomingEnemyViewLocator are used.")]
        [SerializeField] private List<Image> _previewImages = new List<Image>();

        private readonly List<Enemy> _upcomingEnemies = new List<Enemy>();

        /// <summary>
        /// Wave entries of every group, ordered by turn; within a turn, group order is kept.
        /// </summary>
        public void Initialize(WaveGroup[] waveGroups)
        {
            _upcomingEnemies.Clear();
            if (waveGroups != null)
            {
                IEnumerable<WaveData> waves = waveGroups.Where(g => g?.waveData != null).SelectMany(g => g.waveData);
                foreach (WaveData wave in waves.Where(w => w?.spawnData?.enemyPrefab != null).OrderBy(w => w.turnNumber))
                {
                    Enemy enemy = wave.spawnData.enemyPrefab.GetComponentInChildren<Enemy>(true);
                    if (enemy != null)
                    {
                        _upcomingEnemies.Add(enemy);
                    }
                }
            }

            if (_previewImages.Count == 0)
            {
                UpcomingEnemyViewLocator view = FindObjectOfType<UpcomingEnemyViewLocator>();
                if (view != null)
                {
                    _previewImages.AddRange(view.GetComponentsInChildren<Image>(true).Where(img => img.gameObject != view.gameObject));
                }
            }
            RefreshPreview();
        }

        /// <summary>
        /// One wave enemy has spawned: the front of the queue leaves the preview.
        /// </summary>
        public void PopSpawn()
        {
            if (_upcomingEnemies.Count > 0)
            {
                _upcomingEnemies.RemoveAt(0);
            }
            RefreshPreview();
        }

        private void RefreshPreview()
        {
            for (int i = 0; i < _previewImages.Count; i++)
            {
                Image image = _previewImages[i];
                if (image == null)
                {
                    continue;
                }
                bool shown = i < _upcomingEnemies.Count && _upcomingEnemies[i].DefaultInfoSprite != null;
                image.gameObject.SetActive(shown);
                if (shown)
                {
                    Enemy enemy = _upcomingEnemies[i];
                    image.sprite = enemy.DefaultInfoSprite;
                    // DefaultInfoSpriteColor reads the prefab's SpriteRenderer, which not every prefab has.
                    image.color = enemy.GetComponent<SpriteRenderer>() != null ? enemy.DefaultInfoSpriteColor : Color.white;
                }
            }
        }
    }
}
