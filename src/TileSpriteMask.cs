/*
 * Copies the object's rendered sprite into its SpriteMask on Awake, so the mask matches its shape.
 */
using UnityEngine;

public class TileSpriteMask : MonoBehaviour
{
    SpriteMask spriteMask;
    SpriteRenderer spriteRenderer;

    private void Awake()
    {
        spriteMask = GetComponent<SpriteMask>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteMask.sprite = spriteRenderer.sprite;
    }
}
