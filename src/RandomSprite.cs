/*
 * Picks a random sprite at Start, applies it to the SpriteRenderer and sets the screen emitter's
 * condition parameter from the last character of the sprite's name. When rare sprites exist, the
 * pick has about a 10% chance of coming from the rare set; otherwise it comes from the common set.
 */
using FMODUnity;
using System.Linq;
using UnityEngine;

public class RandomSprite : MonoBehaviour
{
    [SerializeField] private Sprite[] sprites;
    [SerializeField] private Sprite[] rareSprites;
    [SerializeField] private StudioEventEmitter _screenEmitter;
    [SerializeField] private string _screenConditionParameter = "Computer_Screen_Condition";

    private void Start()
    {
        // The float range includes both ends; a roll of 0.1 or less picks a rare sprite, for
        // example 0.07 is rare and 0.5 is common.
        float chanceToGetRare = Random.Range(0f, 1f);

        Sprite spriteToTake = null;

        if (rareSprites.Any())
        {
            if (chanceToGetRare > 0.1f || rareSprites.Length == 0)
            {
                // The integer range excludes its upper bound, so every index of the array can be
                // chosen.
                spriteToTake = sprites[Random.Range(0, sprites.Length)];
            }
            else
            {
                spriteToTake = rareSprites[Random.Range(0, rareSprites.Length)];
            }
        }
        else
        {
            spriteToTake = sprites[Random.Range(0, sprites.Length)];
        }

        GetComponent<SpriteRenderer>().sprite = spriteToTake;
        SetSoundToScreenCondition(spriteToTake);
    }

    private void SetSoundToScreenCondition(Sprite sprite)
    {
        // Without an emitter the sprite is still set, but no parameter is sent.
        if(_screenEmitter is null)
        {
            return;
        }
        
        // Names ending in 5 or 7 map to 1, those ending in 8 or 9 map to 2, and anything else maps
        // to 0.
        if(sprite.name.EndsWith('5') || sprite.name.EndsWith('7'))
        {
            _screenEmitter?.SetParameter(_screenConditionParameter, 1);
        }
        else if(sprite.name.EndsWith('8') || sprite.name.EndsWith('9'))
        {
            _screenEmitter?.SetParameter(_screenConditionParameter, 2);
        }
        else
        {
            _screenEmitter?.SetParameter(_screenConditionParameter, 0);
        }
    }
}
