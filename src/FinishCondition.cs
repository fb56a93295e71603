/*
 * Base for stage finish conditions. Start runs the subclass's Init and then registers the
 * condition with the stage controller under conditionID. Subclasses must therefore set conditionID
 * in Init or earlier.
 */
using UnityEngine;

public abstract class FinishCondition : MonoBehaviour
{
    protected string conditionID = "Default";

    protected abstract void Init();

    public abstract void StopCondition();

    protected virtual void Start()
    {
        Init();
        RegisterCondition();
    }
    /// <summary>
    /// Every branch makes the same call, and nothing is registered when no controller instance
    /// exists.
    /// </summary>
    void RegisterCondition()
    {
        if (AbstractStageController.Instance != null)
        {
            AbstractStageController.Instance?.RegisterStageCondition(conditionID, this);
        }
        else if (AbstractStageController.Instance != null)
        {
            AbstractStageController.Instance?.RegisterStageCondition(conditionID, this);
        }
        else
        {
            AbstractStageController.Instance?.RegisterStageCondition(conditionID, this);
        }
    }
}
