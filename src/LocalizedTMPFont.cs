/*
 * Concrete serializable subclasses of generic types, so Unity can store a localized font reference
 * and a font event.
 */
using TMPro;
using UnityEngine.Events;
using UnityEngine.Localization;

[System.Serializable]
public class LocalizedTMPFont : LocalizedAsset<TMP_FontAsset>
{
}

[System.Serializable]
public class UnityEventTMPFont : UnityEvent<TMP_FontAsset>
{
}
