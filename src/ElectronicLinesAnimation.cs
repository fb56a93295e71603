/*
 * Scrolls the _OverlayTex texture of the attached UI Image's material by a fixed step every rate
 * seconds, giving a timed rather than per-frame scroll.
 */
using UnityEngine;

public class ElectronicLinesAnimation : MonoBehaviour
{
    [SerializeField] private Vector2 speed;
    [SerializeField] private float rate;

    private Vector2 currentOffset = new Vector2(0, 0);

    Material material;
    Texture scrollTex;

    private void Awake()
    {
        material = GetComponent<UnityEngine.UI.Image>().material;
        InvokeRepeating("RunAnimation", 0f, rate);
    }

    void RunAnimation()
    {
        // The offset accumulates, so speed (0.1, 0) with rate 0.5 moves the overlay 0.2 units per
        // second.
        currentOffset += speed;
        scrollTex = (Texture2D)material.GetTexture("_OverlayTex");
        material.SetTextureOffset("_OverlayTex", currentOffset);
    }
}
