using UnityEngine;

/// <summary>
/// Tap navigation of the inventory menu on touch screens; the inventory itself handles taps.
/// </summary>
public class MenuTapController : MonoBehaviour
{
}
