/*
 * Localized font event that, after the base class updates the asset, also sets the font on a
 * TextMeshProUGUI on the same GameObject if one is there. Without that component, only the base
 * behavior runs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Components;

[AddComponentMenu("Localization/Asset/Localize TMP Font Event")]
public class LocalizeTMPFontEvent : LocalizedAssetEvent<TMP_FontAsset, LocalizedTMPFont, UnityEventTMPFont>
{
    protected override void UpdateAsset(TMP_FontAsset localizedAsset)
    {
        base.UpdateAsset(localizedAsset);

        if(gameObject.TryGetComponent(out TextMeshProUGUI textComponent))
        {
            textComponent.font = localizedAsset;
        }
    }
}
