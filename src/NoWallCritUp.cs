using UnityEngine;

/// <summary>
/// Increases crit chance if ball didn't touch a wall since last enemy or wall hit.
/// </summary>
public class NoWallCritUp : BallChip
{
    [Header("Effect Settings"), SerializeField]
    private int AdditionalCrit = 50;

    [SerializeField]
    private ParticleSystem particleSystem;

    private int defaultCritChance;
    /// <summary>
    /// cMode keeps the bonus from being added or removed twice, or removed without having been added.
    /// </summary>
    private bool cMode;
    private int addedCrit;

    public override void Setup()
    {
        defaultCritChance = PlayerBehaviour.Instance.Stats.CritChance.Value;
        int v = StatNames.IndexOf("chance");
        if (v >= 0) AdditionalCrit = StatValues[v];
    }

    public override void ActionBind()
    {
        MyBall.LevelElementHit += this.OnLevelElementHit;
        MyBall.Kicked += OnKicked;
        MyBall.LeaveDmgMode += OnLeaveDmgMode;
    }

    public override void ActionUnBind()
    {
        MyBall.LevelElementHit -= this.OnLevelElementHit;
        MyBall.Kicked -= OnKicked;
        MyBall.LeaveDmgMode -= OnLeaveDmgMode;
    }

    private void OnKicked()
    {
        HandleCritChance(true);
    }

    private void OnLeaveDmgMode()
    {
        HandleCritChance(false);
    }

    /// <summary>
    /// Returns stats crit back to default values.
    /// </summary>
    private void OnLevelElementHit(Collision2D collision)
    {
        HandleCritChance(false);
    }

    private void Update()
    {
        particleSystem.transform.up = MyBall.RBody.velocity;
    }

    private void HandleCritChance(bool isActive)
    {
        if (isActive)
        {
            if (!cMode)
            {
                addedCrit = Mathf.Min(MyBall.CritChance + AdditionalCrit, 100) - MyBall.CritChance;
                MyBall.CritChance += addedCrit;
            }
            cMode = true;
            particleSystem.Play();
            return;
        }

        if (cMode)
        {
            cMode = false;
            MyBall.CritChance -= addedCrit;
            particleSystem.Stop();
            particleSystem.Clear();
        }
    }
}
