/*
 * Requires implementers to return a SaveObjectData through GetSaveObject.
 */
using UnityEngine;

public interface ISaveableObject
{
    SaveObjectData GetSaveObject();
}
