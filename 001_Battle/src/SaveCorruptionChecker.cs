using UnityEngine;

/// <summary>
/// Its Start and Update do nothing.
/// </summary>
public class SaveCorruptionChecker : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
