using UnityEngine;

/// <summary>
/// Falling rock that breaks on its first collision.
/// </summary>
public class RockScript : MonoBehaviour
{
    [SerializeField]private float destroyTimer =1f;
    [SerializeField] private Animator anim;
    [SerializeField] private GameObject DMGBox;

    /// <summary>
    /// Method to remove the DMG Box when collading to prevent multi kills. Then it trigger a destory animation and destory the rock aber a given time (destroyTimer).
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Disabled on the first contact of any kind, so the rock only deals damage once before
        // breaking.
        DMGBox.SetActive(false);
        anim.SetTrigger("Break");
        Destroy(gameObject, destroyTimer);
    }

}
