using UnityEngine;

/// <summary>
/// Bomb shot by the wall boss canon: flies along its transform.right at the given speed.
/// </summary>
public class CanonBomb : MonoBehaviour
{
    [SerializeField] private float lifeTime = 6f;

    private float speed;

    public void Fire(float speed)
    {
        this.speed = speed;
        Destroy(gameObject, lifeTime);
    }

    private void Update()
    {
        transform.position += transform.right * speed * Time.deltaTime;
    }
}
