/*
 * Defines an enemy that refuses movement and healing and always sets its targeting UI off. When
 * disabled, it marks its animation finished and invokes any pending damaged-animation-end callback
 * with itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battle.Enemies
{
	public class BarricadeEnemy : Enemy
	{
		#region Fields

		#endregion

		#region Unity Event Functions
		#endregion
		#region EnemyFuncs

		public override bool CanBeHealed => false;

		public override bool Move(Vector3 position, int slotIndex = -1)
		{
			return false;
		}

		public override void ToggleTargetedUI(bool on)
		{
			_targetingUI.GetComponent<TargetingUI>().SetTargeting(false);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (!_animationHasFinished)
			{
				_animationHasFinished = true;
			}
			// The callback is invoked even when the animation had already finished.
			_cbOnDamagedAnimationEnd?.Invoke(this);
		}
		#endregion
		
		public override void Heal(float amount)
		{
			
		}
	}
}
