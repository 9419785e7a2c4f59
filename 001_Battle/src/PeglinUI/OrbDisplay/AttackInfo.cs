/*
 * Value struct holding an attack's name, base and modified damage and crit, and two descriptions.
 */
namespace PeglinUI.OrbDisplay
{
	public struct AttackInfo
	{
		public string Name;
		public float BaseDamage;
		public float ModDamage;
		public float BaseCrit;
		public float ModCrit;
		public string Description;
        public string EnglishDescription;
	}
}
