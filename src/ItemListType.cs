using System;
using System.Collections.Generic;
using Databox;

/// <summary>
/// Databox field that stores a list of inventory items (Inventory Storage and NewItems).
/// </summary>
[Serializable]
public class ItemListType : DataboxType
{
    public List<ItemIdType> Value = new List<ItemIdType>();
}
