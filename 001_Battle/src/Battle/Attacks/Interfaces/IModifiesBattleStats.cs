/*
 * Contract for objects that change battle stats when ModifyStatsOnFire is called.
 */
namespace Battle.Attacks.Interfaces
{
	public interface IModifiesBattleStats
	{
		void ModifyStatsOnFire();
	}
}
