/*
 * Holds serialized references to light, dusk and night castle objects, the two stage thresholds
 * between them, and a private stage-progress count.
 */
using UnityEngine;

public class CastleDarknessManager : MonoBehaviour
{
    [SerializeField]
    private GameObject _castleLight;
    [SerializeField]
    private GameObject _castleDusk;
    [SerializeField]
    private GameObject _castleNight;

    [SerializeField]
    private int _stageDuskTreshold;
    [SerializeField]
    private int _stageNightTreshold;

    private int _stageProgress;
}
