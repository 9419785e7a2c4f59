// Counts the enemies killed while it is enabled; read by the "Enemies Killed" text.
using Battle.Enemies;
using UnityEngine;

public class StatsController : MonoBehaviour
{
    public int NumEnemiesKilled { get; private set; }

    private void OnEnable()
    {
        Enemy.OnEnemyDestroyed += CountKill;
    }

    private void OnDisable()
    {
        Enemy.OnEnemyDestroyed -= CountKill;
    }

    private void CountKill(Enemy enemy)
    {
        NumEnemiesKilled++;
    }
}
