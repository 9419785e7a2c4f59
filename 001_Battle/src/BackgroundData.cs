using UnityEngine;

/// <summary>
/// One background and its bouncer prefab, used for a run of rooms.
/// </summary>
[CreateAssetMenu(fileName = "Background Data")]
public class BackgroundData : ScriptableObject
{
    public GameObject Background;
    public int lengthOfRooms; // How many rooms in a row until a new background is wanted
    public GameObject BouncerPrefab;
}
