/*
 * Asset holding a deck as an editable list of ball objects.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Deck Data")]
public class DeckData : ScriptableObject
{
    public List<GameObject> Balls;
}
