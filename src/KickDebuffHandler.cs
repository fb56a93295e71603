/*
 * Limits rapid kicking and shows the limit as a battery sprite. Each Kick call counts up and
 * restarts a short cooldown. Reaching _kicksTillWarning shows the warning sprite. Reaching
 * _kicksTillBuff shows the empty sprite, sets buffActive (which KickAbility checks before kicking)
 * and starts the longer cooldown instead. When the cooldown runs out in Update, buffActive clears,
 * the count returns to zero, and the sprite is either cleared or briefly shows full.
 */
using UnityEngine;

public class KickDebuffHandler : MonoBehaviour
{
    [SerializeField] private float _kickCooldownDuration = 0.6f;
    [SerializeField] private float _buffCooldownDuration = 3f;
    [SerializeField] private int _kicksTillWarning = 3;
    [SerializeField] private int _kicksTillBuff = 4;
    [SerializeField] private bool _showRechargedAfterWarning;
    [SerializeField] private float _showRechargedDuration = 1f;
    [SerializeField] private Sprite[] _sprites = new Sprite[3];
    [HideInInspector] public bool buffActive;
    private SpriteRenderer _spriteRenderer;
    private int _counter;
    private float _timer;
    private bool _timerActive;

    private void Awake()
    {
        if(_kickCooldownDuration < 0.6f)
        {
            Debug.LogWarning($"kickCooldownDuration of  {_kickCooldownDuration} is probably lower than kick-duration itself, should be increased");
        }
        if (_kicksTillBuff <= _kicksTillWarning)
        {
            Debug.LogWarning($"KicksTillBuff is equal or smaller than KicksTillWarning!");
        }
            _spriteRenderer = GetComponent<SpriteRenderer>();
        ClearSprite();
    }
    private void Update()
    {
        if (_timerActive)
        {
            _timer -= Time.deltaTime;
            if (_timer < 0)
            {
                buffActive = false;
                _timerActive = false;
                float tmpTill;
                if (_showRechargedAfterWarning)
                {
                    tmpTill = _kicksTillWarning;
                }
                else
                {
                    tmpTill = _kicksTillBuff;
                }
                // With the defaults, four kicks each within 0.6 s of the last block kicking for 3
                // s, after which the full sprite shows for 1 s. Stopping after three kicks clears
                // the warning, unless _showRechargedAfterWarning lowers this threshold to 3.
                if (_counter >= tmpTill)
                {
                    ShowFullBattery();
                    Invoke(nameof(ClearSprite), _showRechargedDuration);
                }
                else
                {
                    ClearSprite();
                }
                _counter = 0;
            }
        }
    }
    public void Kick()
    {
        _counter++;
        if (_counter == _kicksTillBuff)
        {
            ShowEmptyBattery();
            buffActive = true;
            _timer = _buffCooldownDuration;
            // Returns before _timerActive is set. This relies on the timer still running from the
            // previous kick's cooldown, which holds whenever _kicksTillBuff is above 1.
            return;
        }
        if (_counter == _kicksTillWarning)
        {
            // Cancels a pending ClearSprite from an earlier recharge display, so it cannot erase
            // the warning.
            CancelInvoke(nameof(ClearSprite));
            ShowLowBatteryWarning();
        }
        _timer = _kickCooldownDuration;
        _timerActive = true;
    }
    private void ClearSprite()
    {
        // Also clears buffActive, so the delayed call after a recharge leaves kicking allowed.
        buffActive = false;
        _spriteRenderer.sprite = null;
    }
    private void ShowFullBattery()
    {
        _spriteRenderer.sprite = _sprites[0];
    }
    private void ShowLowBatteryWarning()
    {
        _spriteRenderer.sprite = _sprites[1];
    }
    private void ShowEmptyBattery()
    {
        buffActive = true;
        _spriteRenderer.sprite = _sprites[2];
    }
}
