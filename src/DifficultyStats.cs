using Databox;

/// <summary>
/// Difficulty scaling of the run, read from the run save's Difficulty entry. Each value is a
/// percentage applied per enemy level.
/// </summary>
public class DifficultyStats
{
    public float HpScale;
    public float DmgScale;
    public float AttackCooldownScale;
    public float RageModeTimerScale;

    public DifficultyStats(DataboxObject runSave)
    {
        HpScale = runSave.GetData<FloatType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Difficulty.EntryName, DataTable_KEYS.Game.Difficulty._HpScaling).Value;
        DmgScale = runSave.GetData<FloatType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Difficulty.EntryName, DataTable_KEYS.Game.Difficulty._DmgScaling).Value;
        AttackCooldownScale = runSave.GetData<FloatType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Difficulty.EntryName, DataTable_KEYS.Game.Difficulty._AttackCooldownScaling).Value;
        RageModeTimerScale = runSave.GetData<FloatType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Difficulty.EntryName, DataTable_KEYS.Game.Difficulty._RageModeTimerScaling).Value;
    }
}
