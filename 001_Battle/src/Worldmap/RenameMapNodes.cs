/*
 * Renames every MapNode found to the active scene's name plus a one-based counter, giving the
 * distinct names MapNode uses as save keys.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Worldmap
{
    public class RenameMapNodes : MonoBehaviour
    {
        public void RenameNodes() //context menu disabled so it isn't called accidentally
        {
            MapNode[] nodes = FindObjectsOfType<MapNode>();
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i].gameObject.name = SceneManager.GetActiveScene().name + "-Node_" + (i + 1);
            }
        }
    }
}
