/*
 * Base for serializable save entries: each one saves and deletes itself under its Name key and
 * carries a flag that tells the save manager whether to delete it on loss.
 */
using ToolBox.Serialization;
using UnityEngine;

public abstract class SaveObjectData : ISerializable
{
    [SerializeField] private bool _deleteOnLose;
    
    public bool DeleteOnLose => _deleteOnLose;

    /// <summary>
    /// Name is the storage key, so entries with the same Name overwrite each other.
    /// </summary>
    public abstract string Name { get; }
    
    public SaveObjectData(bool deleteOnLose)
    {
        _deleteOnLose = deleteOnLose;
    }
    
    public void Save()
    {
        DataSerializer.Save<SaveObjectData>(Name, this);
    }

    public void Delete()
    {
        DataSerializer.DeleteKey(Name);
    }
}
