/*
 * Makes an enemy's UI clickable: a left pointer-down passes the owning Enemy, found by walking up
 * the hierarchy and cached, to OnEnemyClicked. On enable it shrinks an attached BoxCollider2D to
 * part of the rect, and SetTargeting shows or hides every child.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Battle.Enemies
{
    public class TargetingUI : MonoBehaviour, IPointerDownHandler
    {
        private Enemy _enemy;
        public Enemy Enemy
        {
            get
            {
                // Cached once found; a null result is looked up again on the next access.
                if (_enemy != null) return _enemy;
                _enemy = FindEnemyInParent(transform);
                return _enemy;
            }
        }

        private void OnEnable()
        {
            var boxCollider = GetComponent<BoxCollider2D>();
            var rectTransform = GetComponent<RectTransform>();

            if (boxCollider != null)
            {
                // The collider covers 60% of the width and 75% of the height, shifted down by 0.3;
                // a 100 by 200 rect gives 60 by 150.
                boxCollider.size = new Vector2(rectTransform.rect.size.x * 0.6f, rectTransform.rect.size.y * 0.75f);
                boxCollider.offset = new Vector2(0, -0.3f);
            }
        }

        private Enemy FindEnemyInParent(Transform t)
        {
            var enemy = t.gameObject.GetComponentInParent<Enemy>();
                
            if (enemy == null && t.parent == null)
            {
                Debug.LogError("FindEnemyInParent(): No Enemy script found");
            }

            // A miss moves the search to the parent; a miss at the root logs an error and returns
            // null.
            return enemy != null || t.parent == null ? enemy : FindEnemyInParent(t.parent);
        }

        public void SetTargeting(bool status)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(status);
            }
        }

        // IPointerDownHandler
        public void OnPointerDown(PointerEventData eventData)
        {
            // Other buttons are ignored.
            if (eventData.button == PointerEventData.InputButton.Left)
                Enemy.OnEnemyClicked(Enemy);
        }
    }
}
