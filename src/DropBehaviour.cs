using DG.Tweening;
using UnityEngine;
using UnityEngine.Pool;
using FMODUnity;

/// <summary>
/// Pooled ground splat that plays a landing sound and fades to clear before returning to its pool.
/// </summary>
public class DropBehaviour : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    public Color _originColor;

    [SerializeField] private EventReference s_landing;

    [SerializeField] private float fadeOutDuration = 5f;

    private Tween fade;
    public IObjectPool<DropBehaviour> Pool { get; set; }

    private void Awake()
    {
        // The color captured here is overwritten by the spawner with the splat color each time the
        // splat is taken from the pool.
        _originColor = spriteRenderer.color;
    }

    public void Init()
    {
        RuntimeManager.PlayOneShot(s_landing, transform.position);

        spriteRenderer.color = _originColor;
        fade = spriteRenderer.DOColor(Color.clear, fadeOutDuration).OnComplete(ReleaseFromPool);
    }
    void ReleaseFromPool()
    {
        Pool.Release(this);
    }

    private void OnDestroy()
    {
        // Stops the fade so its completion callback cannot release a destroyed object.
        fade.Kill(false);
    }
}
