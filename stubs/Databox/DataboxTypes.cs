// Stand-in for Databox (field types): the DataboxType base and the built-in field types the game uses.
using System;
using System.Collections.Generic;

namespace Databox
{
    /// <summary>Base of every Databox field value; subclasses are saved with their public fields and settable properties.</summary>
    [Serializable]
    public abstract class DataboxType
    {
        /// <summary>Raised by types whose Value setter reports changes (IntType).</summary>
        public event Action<DataboxType> OnValueChanged;
        protected void ValueChanged() => OnValueChanged?.Invoke(this);
    }
}

[Serializable]
public class IntType : Databox.DataboxType
{
    int _value;
    public int Value { get => _value; set { _value = value; ValueChanged(); } }
    public IntType() { }
    public IntType(int value) { Value = value; }
}

[Serializable]
public class FloatType : Databox.DataboxType
{
    public float Value;
    public FloatType() { }
}

[Serializable]
public class StringType : Databox.DataboxType
{
    public string Value = "";
    public StringType() { }
    public StringType(string value) { Value = value; }
}

[Serializable]
public class BoolType : Databox.DataboxType
{
    public bool Value;
    public BoolType() { }
    public BoolType(bool value) { Value = value; }
}

[Serializable]
public class StringListType : Databox.DataboxType
{
    public List<string> Value = new List<string>();
    public StringListType() { }
    public StringListType(List<string> value) { Value = value; }
}

[Serializable]
public class IntListType : Databox.DataboxType
{
    public List<int> Value = new List<int>();
    public IntListType() { }
    public IntListType(List<int> value) { Value = value; }
}

/// <summary>A path under Resources; Load() returns what Resources.Load gives for it.</summary>
[Serializable]
public class ResourceType : Databox.DataboxType
{
    public string resourcePath = "";
    public ResourceType() { }
    public UnityEngine.Object Load() => UnityEngine.Resources.Load(resourcePath);
}
