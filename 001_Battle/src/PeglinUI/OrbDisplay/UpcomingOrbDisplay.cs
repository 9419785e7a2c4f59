// One orb of the plunger preview: the orb's sprite, its name label (faded out when drawn), the draws its persistence has left, and the orb tooltip on hover.
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace PeglinUI.OrbDisplay
{
    public class UpcomingOrbDisplay : MonoBehaviour
    {
        [Tooltip("Shows the orb; defaults to the SpriteRenderer on the display object's root.")]
        [SerializeField] private SpriteRenderer _orbRenderer;
        [SerializeField] private CanvasGroup _textCanvasGroup;
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private GameObject _persistIndicator;
        [SerializeField] private TMP_Text _persistText;
        [SerializeField] private GameObject _orbInfoWidgetPrefab;
        [SerializeField] private Vector3 _widgetOffset = new Vector3(1f, 0f, 0f);

        private Attack _attack;
        private ObjectPoolerDict _widgetPool;
        private Canvas _infoCanvas;
        private GameObject _widget;
        private bool _isActiveOrb;

        public void Initialize(GameObject orbPrefab, ObjectPoolerDict pool, Canvas infoCanvas)
        {
            _widgetPool = pool;
            _infoCanvas = infoCanvas;
            _attack = orbPrefab.GetComponent<Attack>();
            _isActiveOrb = false;

            // Called right after the display object is instantiated, so the root is that object.
            Transform root = transform.root;
            if (_orbRenderer == null)
            {
                _orbRenderer = root.GetComponent<SpriteRenderer>();
            }
            SpriteRenderer orbSprite = orbPrefab.GetComponentInChildren<SpriteRenderer>(true);
            if (_orbRenderer != null && orbSprite != null)
            {
                _orbRenderer.sprite = orbSprite.sprite;
                _orbRenderer.color = orbSprite.color;
            }
            // Waiting orbs stand still; DeckInfoManager starts the drawn orb's Animator through its speed.
            Animator animator = root.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.speed = 0f;
            }

            if (_nameText != null && _attack != null)
            {
                _nameText.text = _attack.GetNameWithLevel();
            }
            if (_textCanvasGroup != null)
            {
                _textCanvasGroup.DOKill();
                _textCanvasGroup.alpha = 1f;
            }
            ShowPersistDraws(0);
        }

        /// <summary>
        /// Receives the drawn orb's persist level minus one after its attack: -2 for an orb that
        /// does not persist, and otherwise the orb comes back persistLevel + 2 more times.
        /// </summary>
        public void UpdatePersistentOrb(int persistLevel)
        {
            ShowPersistDraws(persistLevel + 2);
        }

        public void StartTextCanvasFade(float duration)
        {
            if (_textCanvasGroup != null)
            {
                _textCanvasGroup.DOKill();
                _textCanvasGroup.DOFade(0f, duration);
            }
        }

        /// <summary>
        /// The orb leaves the stack for the active slot: its tooltip closes and hovering stops.
        /// </summary>
        public void PreSetActive()
        {
            HideWidget();
            _isActiveOrb = true;
        }

        /// <summary>
        /// The orb now sits in the active slot: the label stays hidden.
        /// </summary>
        public void SetActive()
        {
            _isActiveOrb = true;
            if (_textCanvasGroup != null)
            {
                _textCanvasGroup.DOKill();
                _textCanvasGroup.alpha = 0f;
            }
        }

        private void ShowPersistDraws(int draws)
        {
            if (_persistIndicator != null)
            {
                _persistIndicator.SetActive(draws > 0);
            }
            if (_persistText != null)
            {
                _persistText.text = draws > 0 ? draws.ToString() : "";
            }
        }

        private void OnMouseEnter()
        {
            if (_isActiveOrb || _widget != null || _attack == null || _orbInfoWidgetPrefab == null || _widgetPool == null || _infoCanvas == null)
            {
                return;
            }
            _widget = _widgetPool.InstantiateObject(_orbInfoWidgetPrefab);
            _widget.transform.SetParent(_infoCanvas.transform);
            _widget.transform.localScale = Vector3.one;
            OrbInfoWidget info = _widget.GetComponent<OrbInfoWidget>();
            if (info != null)
            {
                // In-battle values, e.g. the echo and memory bonuses of this battle.
                _attack.UpdateBattleParameters();
                info.Initialize(_attack.GetNameWithLevel(), (int)_attack.DamagePerPeg, (int)_attack.GetModifiedDamagePerPeg(0),
                    (int)_attack.CritDamagePerPeg, (int)_attack.GetModifiedDamagePerPeg(1), _attack.Description, _attack.EnglishDescription);
                info.MoveToPosition(transform.position, _widgetOffset);
            }
        }

        private void OnMouseExit()
        {
            HideWidget();
        }

        private void OnDisable()
        {
            HideWidget();
        }

        private void HideWidget()
        {
            if (_widget != null)
            {
                _widget.SetActive(false);
            }
            _widget = null;
        }
    }
}
