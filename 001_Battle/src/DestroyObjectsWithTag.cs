/*
 * On Start, destroys every active GameObject carrying the tag named in tagToDestroy.
 */
using UnityEngine;

public class DestroyObjectsWithTag : MonoBehaviour
{
    public string tagToDestroy = "";
    void Start()
    {
        var foundObjects = GameObject.FindGameObjectsWithTag(tagToDestroy);
        foreach (var foundObject in foundObjects)
        {
            Destroy(foundObject);
        }
    }
}
