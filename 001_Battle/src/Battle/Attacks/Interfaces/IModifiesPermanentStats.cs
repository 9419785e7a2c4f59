/*
 * Same ModifyStatsOnFire signature as IModifiesBattleStats, but as a separate type for permanent
 * stats.
 */
namespace Battle.Attacks.Interfaces
{
	public interface IModifiesPermanentStats
	{
		void ModifyStatsOnFire();
	}
}
