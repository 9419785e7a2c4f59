/*
 * On Awake, gives every ArrowSelection under this object, inactive ones included, the
 * RewiredEventSystem found on the object tagged InputSystem.
 */
using UnityEngine;
using Rewired.Integration.UnityUI;

public class RewiredEventFinder : MonoBehaviour
{
    private void Awake()
    {
        RewiredEventSystem rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();

        ArrowSelection[] arrowSelections = GetComponentsInChildren<ArrowSelection>(true);

        foreach (ArrowSelection arrowSelection in arrowSelections)
        {
            arrowSelection.EventSystem = rewiredEventSystem;
        }
    }
}
