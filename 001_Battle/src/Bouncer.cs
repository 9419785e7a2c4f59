using UnityEngine;

/// <summary>
/// Has no behaviour; its methods are empty.
/// </summary>
public class Bouncer : MonoBehaviour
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
