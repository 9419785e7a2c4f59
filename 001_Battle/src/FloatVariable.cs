/*
 * A ScriptableObject that holds a float clamped between min and an optional max read from another
 * FloatVariable. Add notifies listeners with the new and old values, while Set changes the value
 * silently and Reset restores the initial value without clamping.
 */
using System;
using UnityEngine;

// The callback method for value changes.
// void function(new val, old val)

[CreateAssetMenu]
public class FloatVariable : ScriptableObject {
    public ValueChanged onValueChanged;
    public delegate void ValueChanged(float newVal, float oldVal);

    [SerializeField]
    private float _initialValue;
    [SerializeField]
    private FloatVariable _maxVariable;
    public float min;

    /// <summary>
    /// Because this field is NonSerialized, the runtime value is not saved into the asset and
    /// starts at 0 until Reset or Set is called.
    /// </summary>
    [NonSerialized]
    private float _value;
    public float Value {
        get { return _value; }
    }

    public float Add(float amount) {
        var oldVal = _value;
        float max = _maxVariable == null ? float.MaxValue : _maxVariable.Value;
        _value = Mathf.Clamp(_value + amount, min, max);
        onValueChanged?.Invoke(_value, oldVal);
        return _value;
    }

    public void AddVoid(float amount) {
        Add(amount);
    }

    public float Subtract(float amount) {
        return Add(-amount);
    }
    
    // reset
    public void Reset() {
        _value = _initialValue;
    }

    // set
    public void Set(float value) {
        float max = _maxVariable == null ? float.MaxValue : _maxVariable.Value;
        _value = Mathf.Clamp(value, min, max);
    }
}
