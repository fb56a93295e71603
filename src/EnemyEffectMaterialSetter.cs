/*
 * On start, swaps the shared death particle system's renderer material for this one and sets its
 * texture sheet row count.
 */
using UnityEngine;

public class EnemyEffectMaterialSetter : MonoBehaviour
{
    [SerializeField]
    Material effectMaterial;

    [SerializeField] int RowCount;
    // Start is called before the first frame update
    void Start()
    {
        Effector.Instance.deathParticles.GetComponent<ParticleSystemRenderer>().material = effectMaterial;
        var text=  Effector.Instance.deathParticles.textureSheetAnimation;
        text.numTilesY = RowCount;
    }
    

    
}
