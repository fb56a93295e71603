using System;
using Databox;

/// <summary>
/// Databox field that stores an item kind.
/// </summary>
[Serializable]
public class ItemEnumType : DataboxType
{
    public ItemEnum Value;
}
