/*
 * Pool of orb prefabs; GetRandomOrbs calls Shuffle on the array and then returns its first
 * numberOfOrbs entries.
 */
using PeglinUtils;
using UnityEngine;

[CreateAssetMenu(menuName = "Deck/Orb Pool")]
public class OrbPool : ScriptableObject
{
    public GameObject[] AvailableOrbs;

    public GameObject[] GetRandomOrbs(int numberOfOrbs)
    {
        AvailableOrbs.Shuffle();
        var outList = new GameObject[numberOfOrbs];

        // A numberOfOrbs larger than the pool throws IndexOutOfRangeException.
        for (var i = 0; i < numberOfOrbs; i++) outList[i] = AvailableOrbs[i];
        
        return outList;
    }
}
