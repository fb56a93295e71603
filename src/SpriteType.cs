using System;
using Databox;
using UnityEngine;

/// <summary>
/// Databox field that references a sprite resource by its path.
/// </summary>
[Serializable]
public class SpriteType : DataboxType
{
    public string resourcePath;

    public Sprite Load()
    {
        return Resources.Load<Sprite>(resourcePath);
    }
}
