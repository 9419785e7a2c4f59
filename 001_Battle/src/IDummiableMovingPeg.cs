/*
 * An id, a dummy flag, an object name, and a Vector3 position and scale that can be read and set.
 */
using UnityEngine;

public interface IDummiableMovingPeg
{
    string GetId();
    void SetDummyStatus(bool status);
    Vector3 GetPosition();
    void SetPosition(Vector3 position);
    Vector3 GetScale();
    void SetScale(Vector3 scale);
    string GetObjectName();
}
