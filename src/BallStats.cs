/*
 * Builds a ball's stats from one row of the Balls table in a Databox save, keyed by id. Stat names
 * and their upgrade values arrive as two parallel lists, and the damage figure is looked up in
 * them by the "damage" name.
 */
using System.Collections.Generic;
using Databox;

[System.Serializable]
public class BallStats
{
    public string Name;
    public int Dmg;
    public int Weight;
    public float DmgActivationSpeed;
    public string ID;

    List<string> statNames;
    List<int> statValues;

    public List<string> StatNames { get => statNames; }
    public List<int> StatValues { get => statValues; }
    public BallStats(DataboxObject runSave, string id)
    {
        // Both lists are loaded first because GetDamage, called a few lines below, reads them.
        statNames       = runSave.GetData<StringListType>(DataTable_KEYS.Balls.TableName, id, DataTable_KEYS.Balls.Ball._StatNames).Value;
        statValues      = runSave.GetData<IntListType>(DataTable_KEYS.Balls.TableName, id, DataTable_KEYS.Balls.Ball._StatUpgradeValue).Value;

        Name            = runSave.GetData<StringType>(DataTable_KEYS.Balls.TableName, id, DataTable_KEYS.Balls.Ball._Name).Value;
        Dmg             = GetDamage();
        Weight          = runSave.GetData<IntType>(DataTable_KEYS.Balls.TableName, id, DataTable_KEYS.Balls.Ball._Weight).Value;
        DmgActivationSpeed = runSave.GetData<FloatType>(DataTable_KEYS.Balls.TableName, id, DataTable_KEYS.Balls.Ball._DmgActivationSpeed).Value;
        ID              = id;
    }


    private int GetDamage()
    {
        // Requires "damage" in the names list, at the same index as its value; if it is absent,
        // IndexOf gives -1 and the indexer throws.
        var dmgIndex = statNames.IndexOf("damage");
        return statValues[dmgIndex];
    }
}
