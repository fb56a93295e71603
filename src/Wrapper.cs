/*
 * Picks a random ball that is not itself a Wrapper and attaches to it. It rebinds this object's
 * chips to that ball and moves them into the ball's ChipContainer. It then parents its own parent
 * object under the ball and mirrors the ball's damage-mode events on its animator.
 */
using Cinemachine;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class Wrapper : MonoBehaviour
{
    [SerializeField] private Transform _chipContainer;
    [SerializeField] private Animator _animator;
    private AbstractStageController _controller;
    public List<Ball> _availableBalls;
    private int _ballCount;
    private Ball _targetBall;

    void Start()
    {
        GetAvailableBalls();
        _ballCount = _availableBalls.Count;
        _targetBall = SelectTargetBall();

        _targetBall.EnterDmgMode += EnterDMGMode;
        _targetBall.LeaveDmgMode += LeaveDMGMode;

        TransferChips(_targetBall);
        Wrap(_targetBall);
    }

    private Ball SelectTargetBall()
    {
        bool wrapperIsPicked = true;
        Ball selectedBall = default;
        // Drawn Wrapper balls are removed and the draw repeats, so the list needs at least one
        // ball whose name lacks "Wrapper"; _ballCount keeps the random range equal to the list
        // size.
        while (wrapperIsPicked)
        {
            int randomIndex = Random.Range(0, _ballCount);
            selectedBall = _availableBalls[randomIndex];
            if (selectedBall.transform.name.Contains("Wrapper"))
            {
                _ballCount--;
                _availableBalls.RemoveAt(randomIndex);
            }
            else wrapperIsPicked = false;
        }

        return selectedBall;
    }

    private void TransferChips(Ball targetBall)
    {
        Transform targetContainer;
        int i = 0;
        do
        {
            // Children are scanned by index until one is named "ChipContainer".
            targetContainer = targetBall.transform.GetChild(i);
            i++;
            if(targetContainer == null)
            {
                Debug.LogError("Wrapper-Script: Could not find any ChipContainer as destination for wrapper-ballChips");
                break;
            }
        } 
        while (targetContainer.transform.name != "ChipContainer");

        // SetParent moves the first chip out of this container, so GetChild(0) reaches the next
        // one, and the loop ends once the container is empty. Each chip is bound to the target
        // ball and set up before it moves.
        while (_chipContainer.childCount > 0)
        {
            Transform chip = _chipContainer.GetChild(0);
            var chipScript = chip.GetComponentInChildren<BallChip>();
            chipScript.MyBall = targetBall;
            chipScript.Setup();
            chipScript.ActionReBind();
            chip.SetParent(targetContainer);
        }
    }

    private void Wrap(Ball targetBall)
    {
        // The wrapper's parent object becomes a child of the target ball, so it follows that ball.
        transform.parent.SetParent(targetBall.transform);
    }

    private void GetAvailableBalls()
    {
        _controller = AbstractStageController.Instance;
        _availableBalls = new List<Ball>(_controller.GetBallInstances());
    }

    private void EnterDMGMode()
    {
        _animator.SetTrigger("DMG");
    }

    private void LeaveDMGMode()
    {
        _animator.SetTrigger("NoDMG");
    }

    private void OnDestroy()
    {
        _targetBall.EnterDmgMode -= EnterDMGMode;
        _targetBall.LeaveDmgMode -= LeaveDMGMode;

    }
}
