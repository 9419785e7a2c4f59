/*
 * Asset holding new-game and continue-game flags plus scene names, with ForestMap as the new-game
 * default.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Save System/Load Map Data")]
public class LoadMapData : ScriptableObject
{
    public bool NewGame = false;
    public bool ContinueGame = false;
    public string NewGameScene = "ForestMap";
    public string SceneToLoad = "";
}
