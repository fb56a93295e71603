/*
 * At start, gives every SpriteMask on a tile's instantiated object the sprite of that tile, so
 * each mask matches its cell's shape.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class TileMapSpriteMaskPinner : MonoBehaviour
{
    private void Start()
    {
        Tilemap tilemap = GetComponent<Tilemap>();
        // Shrinks cellBounds to the cells actually used, so the scan covers fewer empty cells.
        tilemap.CompressBounds();

        Vector3Int cords = Vector3Int.zero;
        for (cords.x = tilemap.cellBounds.xMin; cords.x <= tilemap.cellBounds.xMax; cords.x++)
        {
            for (cords.y = tilemap.cellBounds.yMin; cords.y <= tilemap.cellBounds.yMax; cords.y++)
            {
                // Cells without an instantiated object, or whose object has no SpriteMask, are
                // skipped.
                SpriteMask spriteMask = tilemap.GetInstantiatedObject(cords)?.GetComponent<SpriteMask>();
                if (spriteMask != null)
                {
                    tilemap.GetSprite(cords);
                    spriteMask.sprite = tilemap.GetSprite(cords);
                }
            }
        }
    }
}
