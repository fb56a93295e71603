/*
 * Moves a train sprite into and out of the scene with DOTween, and plays particles and FMOD sounds
 * along the way. On level start, SpawnTrainArrive slides it in from an offset relative to the
 * player and runs an arrival callback. For the exit, ExitTrainArrive brings it in again and stores
 * two callbacks. TrainLeave then either runs those callbacks, with a black-screen fade, or just
 * drives off and disables itself.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class Train : MonoBehaviour
{
    [Header("Start/End")]
    public float enterPositionX = -20;
    public float exitPositionX = 20;
    public float trainYPlayerOffsett = -1;

    [SerializeField] ParticleSystem stopParticle;
    [SerializeField] ParticleSystem movingParticle;
    [SerializeField] Interactable interactable;

    [Header("References")]
    [SerializeField] string _gameStateParameter = "Game_State";

    [SerializeField] SpriteRenderer spriteRenderer;
    [SerializeField] float fadeAlpha = .5f;
    [SerializeField] float duration = .5f;
    [Header("Sound")]
    [SerializeField] FMODTrainSoundController _soundController;

    private float fullAlpha = 1;
    TweenCallback _leaveCallback;
    Action _enterTrain;
    private Action _arriveTrain;

    private void Awake()
    {
        // The train stays non-interactable until SetExitCallbacks activates it.
        interactable.Activated = false;        
        movingParticle.gameObject.SetActive(false);
    }

    public void SpawnTrainArrive(Vector3 playerSpawn, Action arriveAction)
    {
        _arriveTrain = arriveAction;
        // With the player at (5, 3) and the defaults, the train starts at (-15, 2) and glides to
        // (5, 2) over 2 s, slowing down as it arrives.
        transform.position = new Vector3(playerSpawn.x + enterPositionX, playerSpawn.y + trainYPlayerOffsett, 0);
        Vector3 movePosition = new Vector3(playerSpawn.x, transform.position.y, 0);
        transform.DOMove(movePosition, 2).SetEase(Ease.OutQuad).OnComplete(TrainArrived);
        movingParticle.gameObject.SetActive(true);
        _soundController.PlayArriveSound();
    }

    private void TrainArrived()
    {
        _arriveTrain?.Invoke();  
        stopParticle.Play();
        // FMOD
        _soundController.PlayOpenDoorSound();
    }

    public void ExitTrainArrive(Vector3 playerSpawn, TweenCallback exitCallback, Action EnterTrain)
    {
        // Stops any running movement tween so the new path isn't fought by an old one.
        transform.DOKill();
        gameObject.SetActive(true);
        _soundController.PlayArriveSound();
        movingParticle.gameObject.SetActive(false);
        SetExitCallbacks(exitCallback, EnterTrain);
        transform.position = new Vector3(playerSpawn.x + enterPositionX,playerSpawn.y + trainYPlayerOffsett, 0);
        Vector3 movePosition = new Vector3(playerSpawn.x, transform.position.y, 0);
        // Unlike the arrival, this tween has no completion callback, so the arrival action and
        // door sound don't run.
        transform.DOMove(movePosition, 2).SetEase(Ease.OutQuad);
        movingParticle.gameObject.SetActive(true);
    }

    private void DisableTrain()
    { 
        gameObject.SetActive(false);
    }

    public void SetExitCallbacks(TweenCallback exitCallback, Action EnterTrain)
    {      
        _enterTrain = EnterTrain;
        _leaveCallback = exitCallback;
        // Activating the interactable lets the player board, which makes TrainLeave take the
        // callback branch.
        interactable.Activated = true;
    }

    public void TrainLeave()
    {  
        _soundController.PlayLeaveSound();
        Vector3 exitPosition = transform.position;
        // The exit x is an absolute world coordinate, while the entry position is an offset from
        // the player.
        exitPosition.x= exitPositionX;
        if (_leaveCallback != null && _enterTrain != null)
        {
            // The boarding action runs immediately. The leave callback runs when the 2 s move
            // ends, and the screen fade lasts 3 s.
            _enterTrain?.Invoke();
            transform.DOMove(exitPosition, 2).SetEase(Ease.InCubic).OnComplete(_leaveCallback);
            BlackScreenFade.Instance.FadeIn(3);
        }
        else
        {
            // Without both callbacks, the train just drives off and deactivates itself.
            transform.DOMove(exitPosition, 2).SetEase(Ease.InCubic).OnComplete(DisableTrain);
        }
        movingParticle.gameObject.SetActive(true);
    }

    // fade out Train when Player is behind it
    public void PlayerBehindTrain()
    { 
        spriteRenderer.DOFade(fadeAlpha, duration);
    }

    // fade in Train when Player is outside
    public void PlayerOutsideofTrain()
    {       
        spriteRenderer.DOFade(fullAlpha, duration);
    }
}
