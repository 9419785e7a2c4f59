/*
 * Asset naming a peg layout prefab, the ball's start position and navYOverride, which defaults to
 * float.MinValue.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New PegLayout", menuName = "Peg Layout Data")]
public class PegLayout : ScriptableObject
{
    public GameObject PegLayoutPrefab;
    public Vector2 BallStartingPosition = new Vector2(0, 4);
    public float navYOverride = float.MinValue;
}
