/*
 * Reward defines what the minigame needs from any prize: granting it, how its sprite looks, and
 * showing or hiding a tooltip. RelicReward fills this in for one relic. It uses the relic's own
 * sprite, with a white tint and unit scale, and adds the relic through the RelicManager when
 * granted. Its tooltips go out through static delegates that start as empty delegates. This way
 * the invoke calls do nothing when no tooltip handler has subscribed, and callers do not need to
 * check for subscribers.
 */
using Relics;
using UnityEngine;

namespace Peglin.PegMinigame
{
    public class RelicReward : Reward
    {
        private Relic _relic;
        private RelicManager _relicManager;
        private GameObject _infoWidgetPrefab;
        private RelicTooltip _infoWidgetInstance;

        public Relic Relic { get => _relic; set => _relic = value; }
        
        public delegate void RelicTooltipWorldPos(Relic relic, Vector2 pos, Vector2 anchorPoint);
        /// <summary>
        /// Static, so one tooltip handler serves every RelicReward instance.
        /// </summary>
        public static RelicTooltipWorldPos ShowTooltipWorldPos = delegate { };

        public delegate void HideRelicTooltip(bool onDisable);
        public static HideRelicTooltip HideTooltip = delegate { };
    
        public RelicReward(Relic relic, RelicManager relicManager, GameObject relicInfoWidget)
        {
            _relic = relic;
            _relicManager = relicManager;
            _infoWidgetPrefab = relicInfoWidget;
        }
        
        public override Sprite GetSprite()
        {
            return _relic.sprite;
        }

        public override void Grant()
        {
            _relicManager.AddRelic(_relic);
        }

        public override Color GetSpriteColor()
        {
            return Color.white;
        }

        public override Vector3 GetSpriteLocalScale()
        {
            return Vector3.one;
        }

        public override void DrawTooltip(Canvas canvas, Vector3 position)
        {
            // The Vector3 position is converted implicitly to the Vector2 parameter, which drops
            // z. The anchor is (1, 1). The canvas argument is not used.
            ShowTooltipWorldPos.Invoke(_relic, position, new Vector2(1, 1));
        }

        public override void DisableTooltip()
        {
            HideTooltip?.Invoke(false);
        }
    }

    public abstract class Reward
    {
        public abstract void Grant();
        public abstract Sprite GetSprite();
        public abstract Color GetSpriteColor();
        public abstract Vector3 GetSpriteLocalScale();
        public abstract void DrawTooltip(Canvas canvas, Vector3 position);
        public abstract void DisableTooltip();
    }
}
