/*
 * An id, a dummy flag, and a layer number that can be read and set.
 */
using UnityEngine;

public interface IDummiableLayerChanger
{
    string GetId();
    void SetDummyStatus(bool status);
    int GetLayer();
    void SetLayer(int layer);
}
