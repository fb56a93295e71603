/*
 * Restores a saved run from a Databox save and keeps the run's progress up to date. Load reads the
 * save and, if a run is ongoing, rebuilds the map layers together with the current and last stage,
 * the stage flags and the biotop. SetNextPlayStage picks a random level for a node type from the
 * level data and stores it as the next stage. SetCurrentStagePosition moves the player's position
 * and saves it.
 */
using System;
using Databox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapLoader : MonoBehaviour
{
	[SerializeField] private DataboxObject runSave;

	[SerializeField] private DataboxObject levelData;

	/// <summary>
	/// Set only by LoadMap, and used by SetNextPlayStage to filter levels.
	/// </summary>
	public int Biotop { get; private set; }

	public bool StageFinished
	{
		get
		{
			return stageFinished;
		}
	}

	public bool NextStageCreated
	{
		get
		{
			return nextStageCreated;
		}
	}

	public List<List<FlowNodeType>> FlowGraph
	{
		get
		{
			return _flowGraph;
		}
	}

	public (int,int) CurrentStage
	{
		get
		{
			return currentStage;
		}
	}
	public (int,int) LastStage
	{
		get
		{
			return lastStage;
		}
	}


	private (int,int) currentStage;
	private (int,int) lastStage;
	
	private bool stageFinished;
	private bool nextStageCreated;
	private List<List<FlowNodeType>> _flowGraph;

	/// <summary>
	/// The map is rebuilt only when the Ongoing flag is true, which SaveMap sets. The bool from
	/// LoadMap is not used here.
	/// </summary>
	public void Load()
	{
		runSave.LoadDatabase();

		if(runSave.GetData<BoolType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._Ongoing).Value)
		{
			LoadMap();
		}
	}
	/// <summary>
	/// Picks the level table from stageType, then picks a random level from it for the current
	/// Biotop. For Normal and Miniboss the level's difficulty must also equal xPos.
	/// </summary>
	public void SetNextPlayStage(FlowNodeType.FlowNodeTypeEnum stageType, int xPos = 0)
	{
		if (!levelData.databaseLoaded)
		{
			levelData.LoadDatabase();
		}
		string table;
		switch (stageType)
		{
			case FlowNodeType.FlowNodeTypeEnum.Normal:
			table = DataTable_KEYS.Levels.NormalTable;
			break;
			case FlowNodeType.FlowNodeTypeEnum.Miniboss:
			table = DataTable_KEYS.Levels.MiniBossTable;
			break;
			case FlowNodeType.FlowNodeTypeEnum.Secret:
			// Range(0, 3) gives 0, 1 or 2, so a Secret node becomes Special, Miniboss or Normal
			// with one chance in three each. stageType is rewritten so that the filter below
			// treats it as that type.
			int secretType = UnityEngine.Random.Range(0,3);
			if(secretType == 0)
			{
				table = DataTable_KEYS.Levels.SpecialTable;
				stageType = FlowNodeType.FlowNodeTypeEnum.Special;
			}
			else if(secretType == 1)
			{
				table = DataTable_KEYS.Levels.MiniBossTable;
				stageType = FlowNodeType.FlowNodeTypeEnum.Miniboss;
			}
			else
			{
				table = DataTable_KEYS.Levels.NormalTable;
				stageType = FlowNodeType.FlowNodeTypeEnum.Normal;
			}
			break;
			case FlowNodeType.FlowNodeTypeEnum.Shop:
			table = DataTable_KEYS.Levels.ShopTable;
			break;
			case FlowNodeType.FlowNodeTypeEnum.Boss:
			table = DataTable_KEYS.Levels.BossTable;
			break;
			case FlowNodeType.FlowNodeTypeEnum.Special:
			table = DataTable_KEYS.Levels.SpecialTable;
			break;
			default:
			table = DataTable_KEYS.Levels.NormalTable;
			break;
		}

		var levels = levelData.GetEntriesFromTable(table);
		
		
		List<ResourceType> stagePrefabs;
		if(stageType is FlowNodeType.FlowNodeTypeEnum.Normal or FlowNodeType.FlowNodeTypeEnum.Miniboss or FlowNodeType.FlowNodeTypeEnum.Secret)
		{
			stagePrefabs = levels.Where(pair => ((IntType)pair.Value.data[DataTable_KEYS.Levels.Stage._Difficulty][typeof(IntType)]).Value == xPos && ((IntType)pair.Value.data[DataTable_KEYS.Levels.Stage._Biotop][typeof(IntType)]).Value == Biotop).Select(pair => pair.Value.data[DataTable_KEYS.Levels.Stage._Stage][typeof(ResourceType)] as ResourceType).ToList();
		}
		else
		{
			stagePrefabs = levels.Where(pair => ((IntType)pair.Value.data[DataTable_KEYS.Levels.Stage._Biotop][typeof(IntType)]).Value == Biotop).Select(pair => pair.Value.data[DataTable_KEYS.Levels.Stage._Stage][typeof(ResourceType)] as ResourceType).ToList();
		}
		
		// Throws if no level matches the filter, since stagePrefabs is then empty.
		int index = UnityEngine.Random.Range(0,stagePrefabs.Count);

		// Only the save is changed here. The stageFinished and nextStageCreated fields keep their
		// old values until LoadMap reads them again.
		runSave.SetData<ResourceType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._NextStage,stagePrefabs[index]);
		runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._StageFinished,new BoolType(false));
		runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._NextStageCreated,new BoolType(true));
		runSave.SaveDatabase();
	}
	public void SetCurrentStagePosition(int x, int y)
	{
		runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._CurrentStageX,new IntType(x));
		runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._CurrentStageY,new IntType(y));
		// The old currentStage is written as the last stage before currentStage is replaced.
		// Swapping these steps would save the new position twice.
		runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._LastStageX,new IntType(currentStage.Item1));
		runSave.SetData<IntType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._LastStageY,new IntType(currentStage.Item2));

		lastStage = currentStage;

		currentStage = (x,y);

		runSave.SaveDatabase();
	}

	/// <summary>
	/// Fills the run state from the save and groups the saved nodes back into layers by their x
	/// position.
	/// </summary>
	private bool LoadMap()
	{
		currentStage.Item1 = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._CurrentStageX).Value;
		currentStage.Item2 = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._CurrentStageY).Value;
		lastStage.Item1 = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._LastStageX).Value;
		lastStage.Item2 = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._LastStageY).Value;
		stageFinished = runSave.GetData<BoolType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._StageFinished).Value;
		nextStageCreated = runSave.GetData<BoolType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._NextStageCreated).Value;
		Biotop = runSave.GetData<IntType>(DataTable_KEYS.Game.TableName,DataTable_KEYS.Game.GameRunState.EntryName,DataTable_KEYS.Game.GameRunState._Biotop).Value;
		_flowGraph = new List<List<FlowNodeType>>();
		Dictionary<int, List<FlowNodeType>> nodesByColumn = new Dictionary<int, List<FlowNodeType>>();
		var pairs = runSave.GetEntriesFromTable(DataTable_KEYS.Game.TableName);
		// When there is no map entry, this returns false, but the stage fields and Biotop have
		// already been read in.
		if (!pairs.ContainsKey(DataTable_KEYS.Game.Map.EntryName))
		{
			return false;
		}
		foreach (KeyValuePair<string, Dictionary<Type, DataboxType>> mapValue in runSave.GetValuesFromEntry(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Map.EntryName))
		{
			foreach (DataboxType value in mapValue.Value.Values)
			{
				int x = ((FlowNodeType)value).position.x;
				if (!nodesByColumn.ContainsKey(x))
				{
					nodesByColumn.Add(x, new List<FlowNodeType>());
				}
				nodesByColumn[x].Add((FlowNodeType)value);
			}
		}
		// Columns are looked up as 0 up to the number of keys minus 1. So the saved x values must
		// run from 0 with no gaps, as GenerateGraph's positions do.
		for (int column = 0; column < nodesByColumn.Keys.Count; column++)
		{
			// Sorting by y restores the index order, because GenerateGraph set y to the index
			// minus half the width, which grows with the index.
			List<FlowNodeType> layer = nodesByColumn[column].OrderBy((FlowNodeType o) => o.position.y).ToList();
			_flowGraph.Add(layer);
		}
		if (_flowGraph.Count > 0)
		{
			return true;
		}
		return false;
	}
}
