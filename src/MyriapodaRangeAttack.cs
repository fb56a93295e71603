using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using AnimatorSpriteSwapSystem;
using System.Collections;
using Boss;

/// <summary>
/// Charges up by reskinning body parts one by one, fires a fan of projectiles at the player, then
/// reverts the skins.
/// </summary>
public class MyriapodaRangeAttack : MonoBehaviour
{
    public int numberOfProjectiles = 3;
    public float spreadAngle = 10f;
    [SerializeField]private Transform spawnPoint;
    [SerializeField]private FMODUnity.StudioEventEmitter _attackChargeSound;

    [SerializeField]private GameObject projectilePrefab;
    public UnityEvent attackDone;
    private List<GameObject> projectiles;

    [SerializeField] ReskinDynamic[] bodyPartsReskins; // Array for diff body parts that should change (might be one for each part or the same from the getgo)
    [SerializeField] public float LoadTime; // Total time it takes to set full waves
    [SerializeField] public float waitTime; // Time to wait after the full waves are set
    [SerializeField] public float UnLoadTime; // Total time it takes to unset the waves
    [SerializeField] private Animator anim;

    private GameObject _player;
    private Coroutine loadRoutine;

    void Start()
    {
        // Needs the player singleton to exist before Start.
        _player = PlayerBehaviour.Instance.gameObject;

        for (int i = 0; i < bodyPartsReskins.Length; i++)
        {
            bodyPartsReskins[i].SetIndex(0);
        }
    }

    public void Load()
    {
        loadRoutine = StartCoroutine(LoadAnim());
        _attackChargeSound.Play();
    }

    // Animation calls system to change sprites
    private IEnumerator LoadAnim()
    {
        for (int i = 0; i < bodyPartsReskins.Length; i++)
        {
            bodyPartsReskins[i].SetIndex(1);
            // Spreads LoadTime evenly: 4 parts with 2 seconds of LoadTime switch every 0.5
            // seconds.
            yield return new WaitForSeconds(LoadTime / bodyPartsReskins.Length); // Calculate mathematically at what point a wave should be completed, based on the assumption that there are the same number of waves as body parts
        }

        yield return new WaitForSeconds(waitTime);
    }

    public void StopShot()
    {
        _attackChargeSound.Stop();
        // Stopping mid-load leaves any parts already switched, and the unload then resets them.
        if (loadRoutine != null)
            StopCoroutine(loadRoutine); // Stop whatever the hell was going on
        StartUnload();  // Start unloading at the end of a load
    }
    public void Fire()
    {
        // Expects the boss health two levels up; hp is not used afterwards.
        Boss.BossMainHealth hp = transform.parent.parent.GetComponent<BossMainHealth>();

        for (int i = 0; i < numberOfProjectiles; i++)
        {
            GameObject projectile = Instantiate(projectilePrefab, spawnPoint.transform.position, transform.rotation);

            // Centres the fan on the aim: 3 projectiles at 10 degrees get offsets -10, 0 and +10.
            float angleOffset = spreadAngle * (i - (numberOfProjectiles - 1) / 2f);

            // Points from the player to the spawn, so right faces away from the player; the sprite
            // flip compensates.
            Vector3 dirRight = projectile.transform.position - _player.transform.position;
            projectile.transform.right = dirRight;

            Projectile _projectile = projectile.GetComponent<Projectile>();
            _projectile.FlipXSprite(true);

            Quaternion rotationOffset = _projectile.transform.rotation * Quaternion.Euler(0, 0, angleOffset);
            _projectile.transform.rotation = rotationOffset;

            _projectile.Fire();
        }

        Debug.Log("Myriapoda Fire!");

        attackDone?.Invoke();

        // The last part is reset here because UnLoading skips it.
        bodyPartsReskins[bodyPartsReskins.Length - 1].SetIndex(0);
    }


    public void StartUnload()
    {
        StartCoroutine(UnLoading());

    }


    private IEnumerator UnLoading()
    {
        // Skips the last part; with a single part the delay would divide by zero, though the loop
        // never runs then.
        for (int i = 0; i < bodyPartsReskins.Length - 1; i++)
        {
            bodyPartsReskins[i].SetIndex(0);
            yield return new WaitForSeconds(UnLoadTime / (bodyPartsReskins.Length - 1)); // Calculate mathematically at what point a wave should be completed, based on the assumption that there are the same number of waves as body parts
        }
    }
}
