using System;
using UnityEngine;

/// <summary>
/// Integer 2D position that Databox can store. Its text "[x, y]" is the key of map nodes and
/// buttons.
/// </summary>
[Serializable]
public struct SerializableVectorInt2
{
    public int x;
    public int y;

    public SerializableVectorInt2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static implicit operator SerializableVectorInt2(Vector2Int v) => new SerializableVectorInt2(v.x, v.y);

    public static implicit operator Vector2Int(SerializableVectorInt2 v) => new Vector2Int(v.x, v.y);

    public override string ToString() => "[" + x + ", " + y + "]";
}
