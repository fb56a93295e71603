using System;

/// <summary>
/// One item of the run inventory: the key of its run save entry and its kind.
/// </summary>
[Serializable]
public class ItemIdType
{
    public string Id;
    public ItemEnum itemEnum;

    public ItemIdType() { }

    public ItemIdType(string id, ItemEnum itemEnum)
    {
        Id = id;
        this.itemEnum = itemEnum;
    }
}
