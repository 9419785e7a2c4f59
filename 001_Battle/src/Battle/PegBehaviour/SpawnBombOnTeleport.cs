using UnityEngine;
using DG.Tweening;
using Battle.Enemies;

namespace Battle.PegBehaviour
{
    /// <summary>
    /// This is a simple way to have a pegboard spawn og bombs when the object this is attached to teleports.
    /// 
    /// </summary>
    public class SpawnBombOnTeleport : MonoBehaviour
    {
        [SerializeField]
        private Bomb _bombPrefab;
        public float lerpAnimTime = 0.65f;

        //We're going to iterate over this list upon spawned a bomb.
        private PegSpawnPosition[] possibleSpawnPositions;
        private TeleportEnemy _teleportEnemy;

        private void Awake()
        {
            _teleportEnemy = GetComponent<TeleportEnemy>();
        }

        private void Start()
        {
            // Gathered once at Start, so spawn positions added later are never used.
            possibleSpawnPositions = FindObjectsOfType<PegSpawnPosition>();
        }

        private void OnEnable()
        {
            _teleportEnemy.TeleportingBack += CheckForBombSpawn;
        }

        private void OnDisable()
        {
            _teleportEnemy.TeleportingBack -= CheckForBombSpawn;
        }

        private void CheckForBombSpawn(int slot)
        {
            //Pick a random place to try and spawn in
            var spawnIndex = Random.Range(0, possibleSpawnPositions.Length);
            //Move down the line, checking each spawn location to see if we can spawn a bomb.

            for (int i = 0; i < possibleSpawnPositions.Length; i++)
            {
                //Take the index + our new i position and circularly wrap it to check for a spawn position
                var checkIndex = (spawnIndex + i) % possibleSpawnPositions.Length;

                PegSpawnPosition spawnPosition = possibleSpawnPositions[checkIndex];
                //OK, if we find a position with no bomb children (inactive, or destroyed)
                if (spawnPosition.GetComponentsInChildren<Bomb>().Length == 0)
                {
                    //This is a bit crazy but it checks for a disabled bomb, else it creates one
                    Bomb bomb = spawnPosition.GetComponentInChildren<Bomb>(true);
                    if (bomb == null)
                    {
                        //Spawn our bomb at this location
                        bomb = Instantiate(_bombPrefab, spawnPosition.transform);
                        // A newly made bomb is announced so other systems can register it. A
                        // reused bomb was already known.
                        Peg.OnPegAdded?.Invoke(bomb.gameObject);
                    }
                    else
                    {
                        bomb.gameObject.SetActive(true);
                        bomb.CompletelyResetBomb();

                    }
                    //Request an update to the pegboard
                    bomb.transform.DOScale(1f, lerpAnimTime).From(0, true).onComplete += RequestPegboardUpdate;

                    return;
                }
            }
        }

        private void RequestPegboardUpdate()
        {
            PredictionManager.RequestSimulationPegboardUpdate?.Invoke();
        }
    }
}
