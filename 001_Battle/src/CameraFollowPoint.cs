/*
 * Moves the main camera each frame to follow a target horizontally and sit a fixed offset above it
 * vertically. The height is never allowed below the boss icon's height. A lock setting can freeze
 * upward or downward movement relative to where the camera stood when this component was enabled,
 * or stop all movement.
 */
using UnityEngine;

public class CameraFollowPoint : MonoBehaviour
{
    [Header("This script is enabled externally by MapController. Don't delete.")]
    [SerializeField]
    private Transform _targetTransform;
    public Transform targetTransform { get { return _targetTransform; } }
    [SerializeField]
    private Transform _bossIconTransform;
    public Transform bossIconTransform { get { return _bossIconTransform; } }
    [SerializeField]
    private float _offset = 3.0f;
    public float yOffset { get { return _offset; } }

    [SerializeField]
    private MovementLock _lockY;

    private Vector3 _initialPos = Vector3.zero;

    private void OnEnable()
    {
        // Captured on each enable, so the lock reference is the camera position at the moment this
        // component turns on.
        _initialPos = Camera.main.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (_targetTransform && _lockY != MovementLock.ALL)
        {
            Vector3 newPosition = Camera.main.transform.position; // Get the current camera position
            newPosition.x = _targetTransform.position.x; // Correct the x position
            newPosition.y = _targetTransform.position.y + _offset; // Add the offset to the target position
            // Example: target y 5 plus offset 3 gives 8; with the boss icon at 10, the camera goes
            // to 10. The boss icon must be assigned whenever a target is.
            if (newPosition.y < _bossIconTransform.position.y)
            {
                newPosition.y = _bossIconTransform.position.y;
            }

            
            // A blocked move returns before writing the position, so the x follow is skipped for
            // that frame too.
            if (newPosition.y > _initialPos.y && _lockY == MovementLock.POSITIVE)
            {
                return;
            }
            if (newPosition.y < _initialPos.y && _lockY == MovementLock.NEGATIVE)
            {
                return;
            }
            

            Camera.main.transform.position = newPosition; // Set the new camera position
        }
    }

    public enum MovementLock
    {
        NONE,
        POSITIVE,
        NEGATIVE,
        ALL
    }
}
