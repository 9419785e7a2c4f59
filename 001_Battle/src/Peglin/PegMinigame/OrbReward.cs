/*
 * Wraps an orb object as a minigame prize. The constructor snapshots the orb's attack name,
 * damage, crit and description values, and the sprite getters read its ball component. Grant adds
 * the orb to the deck through the deck manager. The tooltip methods show or hide a single info
 * widget that is built under the given canvas on first use.
 */
using PeglinUI.OrbDisplay;
using UnityEngine;

namespace Peglin.PegMinigame
{
    public class OrbReward : Reward
    {
        private GameObject _orb;
        private PachinkoBall _pb;
        private DeckManager _deckManager;
        private GameObject _infoWidgetPrefab;
        private OrbInfoWidget _infoWidgetInstance;
        /// <summary>
        /// Filled only in the constructor and passed unchanged to the widget on every tooltip draw.
        /// </summary>
        private AttackInfo _attackInfo;

        /// <summary>
        /// What this reward is granting
        /// </summary>
        public GameObject Orb { get => _orb; set => _orb = value; }

        public OrbReward(GameObject orb, DeckManager deckManager, GameObject orbInfoPrefab)
        {
            _orb = orb;
            _deckManager = deckManager;
            _pb = _orb.GetComponent<PachinkoBall>();
            _infoWidgetPrefab = orbInfoPrefab;
            var pbAttack = _pb.GetComponent<Attack>();
            // The parameters are refreshed before reading and the values are copied now, so later
            // changes to the attack do not reach the tooltip.
            pbAttack.UpdateBattleParameters();
            _attackInfo.Name = pbAttack.GetNameWithLevel();
            _attackInfo.BaseDamage = pbAttack.DamagePerPeg;
            // Modified damage is read with argument 0 and modified crit with argument 1 of the
            // same method.
            _attackInfo.ModDamage = pbAttack.GetModifiedDamagePerPeg(0);
            _attackInfo.BaseCrit = pbAttack.CritDamagePerPeg;
            _attackInfo.ModCrit = pbAttack.GetModifiedDamagePerPeg(1);
            _attackInfo.Description = pbAttack.Description;
            _attackInfo.EnglishDescription = pbAttack.EnglishDescription;
            
            if(_pb == null)
            {
                Debug.LogError("Received GameObject with no PachinkoBall script!");
            }
        }


        public override Sprite GetSprite()
        {
            return _pb.sprite;
        }

        public override void Grant()
        {
            // Adds the orb object itself, as the pool returned it, to the deck through the shared
            // deck manager.
            _deckManager.AddOrbToDeck(_orb);
        }

        public override Color GetSpriteColor()
        {
            return _pb.color;
        }

        public override Vector3 GetSpriteLocalScale()
        {
            // Uses the first SpriteRenderer found on the orb or on its children.
            return _orb.GetComponentInChildren<SpriteRenderer>().transform.localScale;
        }

        public override void DrawTooltip(Canvas canvas, Vector3 position)
        {
            // The widget is made on the first call and shown again on later ones.
            if (_infoWidgetInstance == null)
            {
                _infoWidgetInstance = GameObject.Instantiate(_infoWidgetPrefab, canvas.transform).GetComponent<OrbInfoWidget>();
            }
            _infoWidgetInstance.gameObject.SetActive(true);
            _infoWidgetInstance.MoveToPosition(position, new Vector3(0f, 1f));
            // Reinitialized on every draw with the stored snapshot, so the reused widget always
            // shows this reward's values.
            _infoWidgetInstance.Initialize(_attackInfo);
        }

        public override void DisableTooltip()
        {
            // Only hides the instance; it is kept for the next hover.
            if(_infoWidgetInstance != null && _infoWidgetInstance.gameObject.activeInHierarchy)
            {
                _infoWidgetInstance.gameObject.SetActive(false);
            }
        }
    }
}
