/*
 * Whenever it is enabled, clears the static map load data and current node, and destroys the map
 * controller's object if one exists.
 */
using Worldmap;

public class DestroyMapController : UnityEngine.MonoBehaviour
{
    void OnEnable()
    {
        StaticGameData.dataToLoad = null;
        StaticGameData.currentNode = null;
        if (MapController.instance != null)
        {
            Destroy(MapController.instance.gameObject);
        }
    }

}
