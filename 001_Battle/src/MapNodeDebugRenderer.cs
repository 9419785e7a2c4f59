/*
 * Draws each frame, in edit mode as well as play mode, a debug line from this node, lowered half a
 * unit, to every non-null child, raised half a unit. A node that lists itself as a child also logs
 * a warning and gets a short upward line.
 */
using Worldmap;
using UnityEngine;

[ExecuteAlways]
public class MapNodeDebugRenderer : MonoBehaviour
{
    private MapNode _myNode;
    private Vector3 _lineOffset = Vector3.up * .5f;
    private void Start()
    {
        _myNode = GetComponent<MapNode>();
    }

    void Update()
    {
        foreach (MapNode child in _myNode.ChildNodes)
        {
            if (child != null)
            {
                Debug.DrawLine(transform.position - _lineOffset, child.transform.position + _lineOffset);
                if (_myNode == child)
                {
                    Debug.LogWarning("Parent node has itself as child!!");
                    Debug.DrawLine(transform.position, transform.position + new Vector3(0, 1));
                }
            }
                
        }
    }
}
