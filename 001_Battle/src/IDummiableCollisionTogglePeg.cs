/*
 * An id, a dummy flag, and collision state that can be read and set.
 */
using UnityEngine;

public interface IDummiableCollisionTogglePeg
{
    string GetId();
    void SetDummyStatus(bool status);
    bool GetCollisionEnabled();
    void SetCollisionEnabled(bool enabled);
}
