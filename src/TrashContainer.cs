/*
 * Editor helper that clears this object's children and scatters spawnCount random prefabs inside a
 * spawnSize box centred on it. Each prefab is then dropped onto whatever lies below by casting its
 * collider downward.
 */
using UnityEngine;

public class TrashContainer : MonoBehaviour
{
    [SerializeField] private GameObject[] prefabs;
    [SerializeField] private int spawnCount;
    [SerializeField] private Vector2 spawnSize = new Vector2(5, 1);

    [InspectorButton(nameof(SpawnToGround))]
    public bool spawnToGround;

    private void SpawnToGround()
    {
        GameObject spawnedPrefab; 
        // Runs backwards because DestroyImmediate removes each child at once, which shifts the
        // later indices.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(transform.GetChild(i).gameObject);
        }

        // A one-slot buffer, so only the first hit is kept.
        RaycastHit2D[] hits = new RaycastHit2D[1];

        for (int i = 0; i < spawnCount; i++)
        {
            spawnedPrefab = Instantiate(prefabs[Random.Range(0, prefabs.Length)], GetRandomSpawnPosition(), Quaternion.identity, transform);
            // Each prefab needs a Collider2D. With no hit below, the object keeps its random
            // position; otherwise its pivot moves to the contact point.
            if (spawnedPrefab.GetComponent<Collider2D>().Cast(Vector2.down, hits) > 0)
            {
                spawnedPrefab.transform.position = hits[0].point;
            }
        }
    }

    private Vector3 GetRandomSpawnPosition()
    {
        // Halving a range of plus or minus the size gives a box equal to spawnSize, matching the
        // gizmo. Size (5,1) yields x offsets in -2.5..2.5 and y offsets in -0.5..0.5, and z is 0.
        return new Vector3(
            transform.position.x + Random.Range(-spawnSize.x, spawnSize.x) / 2,
            transform.position.y + Random.Range(-spawnSize.y, spawnSize.y) / 2);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(transform.position, spawnSize);
    }
}
