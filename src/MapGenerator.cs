/*
 * Builds a layered map of stage nodes, saves it to a Databox save and picks the type of each node.
 * GenerateGraph first makes one start node, then middle layers whose width doubles up to
 * _splitUpSize and later shrinks, then one Boss node, and finally links each layer to the next by
 * adding target positions to nextNodes. GetNodeType runs while the layers are still being built
 * and reads the layer before it, so layers must be added in order. The four NodeData fields track
 * how many of each special type were handed out. SaveMap writes the whole graph once generation is
 * done.
 */
using System;
using Databox;
using System.Collections.Generic;
using UnityEngine;


public class MapGenerator : MonoBehaviour
{
	[SerializeField] private DataboxObject runSave;

	public List<List<FlowNodeType>> FlowGraph
	{
		get
		{
			return _flowGraph;
		}
	}
	public int StagesCount
	{
		get
		{
			return _stagesCount;
		}
	}
	public int SplitUpSize
	{
		get
		{
			return _splitUpSize;
		}
	}

	/// <summary>
	/// Number of times the width may hit _splitUpSize before the layers start shrinking;
	/// GenerateGraph sets it to _stagesCount / 3 + 1.
	/// </summary>
	private int _fullSplitSizeCount;
	private int _fullSplitCounter = 0;
	[SerializeField]
	private int _stagesCount;

	[SerializeField]
	private int _splitUpSize;

	/// <summary>
	/// Width of the layer being built; it starts at 1 to match the single start node.
	/// </summary>
	private int _splitCounter = 1;

	private List<List<FlowNodeType>> _flowGraph;


	[Header("Stage Data")]
	[SerializeField] private NodeData minibossData;
	[SerializeField] private NodeData secretData;
	[SerializeField] private NodeData shopData;
	[SerializeField] private NodeData specialData;

	public void GenerateGraph()
	{
		// Worked example: _stagesCount 8 and _splitUpSize 4 give a limit of 3 and layer widths 1,
		// 2, 4, 4, 4, 4, 3, 1. The last middle layer is Ceil(4 / 1.5) = 3.
		_fullSplitSizeCount = (_stagesCount / 3) + 1;

		_flowGraph = new List<List<FlowNodeType>>();

		List<FlowNodeType> layer = new List<FlowNodeType>();
		FlowNodeType node = new FlowNodeType(FlowNodeType.FlowNodeTypeEnum.Normal, 0);
		node.position = new Vector2Int(0, 0);
		layer.Add(node);
		_flowGraph.Add(layer);
		List<int> connectionCounts;
		int baseCount;
		int remainder;
		int randomIndex;
		int startIndex;
		int endIndex;
		int lowerExtension;
		int upperExtension;
		// Only stages 1 to _stagesCount - 2 are built here, because the first and last layers are
		// fixed single nodes.
		for (int stage = 1; stage < _stagesCount - 1; stage++)
		{
			if (_fullSplitCounter < _fullSplitSizeCount)
			{
				_splitCounter *= 2;
			}
			else
			{
				_splitCounter = (int)Mathf.Ceil(_splitCounter / 1.5f);
			}
			if (_splitCounter > _splitUpSize)
			{
				_splitCounter = _splitUpSize;
				_fullSplitCounter++;
			}
			if (_splitCounter < 1)
			{
				_splitCounter = 1;
			}
			layer = new List<FlowNodeType>();
			for (int i = 0; i < _splitCounter; i++)
			{
				// Stages 1 and 2 are always Normal, and GetNodeType is only called from stage 3
				// on.
				node = ((stage < 3) ? new FlowNodeType(FlowNodeType.FlowNodeTypeEnum.Normal, stage) : new FlowNodeType(GetNodeType(stage, i), stage));
				// Y is centred on zero, so four nodes get -2, -1, 0, 1 and three get -1, 0, 1.
				node.position = new Vector2Int(stage, i - _splitCounter / 2);
				layer.Add(node);
			}
			_flowGraph.Add(layer);
		}
		layer = new List<FlowNodeType>();
		FlowNodeType bossNode = new FlowNodeType(FlowNodeType.FlowNodeTypeEnum.Boss, _stagesCount - 1);
		layer.Add(bossNode);
		bossNode.position = new Vector2Int(_stagesCount - 1, 0);
		_flowGraph.Add(layer);
		for (int j = 0; j < _flowGraph.Count - 1; j++)
		{
			connectionCounts = new List<int>();
			if (_flowGraph[j + 1].Count >= _flowGraph[j].Count)
			{
				// When the next layer is as wide or wider, each source gets an equal share of
				// targets. With 2 to 4 the share is 2 and nothing is left over, so node 0 takes
				// targets 0 to 1 and node 1 takes 2 to 3.
				baseCount = _flowGraph[j + 1].Count / _flowGraph[j].Count;
				remainder = _flowGraph[j + 1].Count % _flowGraph[j].Count;
				for (int k = 0; k < _flowGraph[j].Count; k++)
				{
					connectionCounts.Add(baseCount);
				}
				// Leftover targets go to random sources, and no source may go past 3.
				while (remainder > 0)
				{
					randomIndex = UnityEngine.Random.Range(0, connectionCounts.Count);
					if (connectionCounts[randomIndex] < 3)
					{
						connectionCounts[randomIndex]++;
						remainder--;
					}
				}
				startIndex = 0;
				endIndex = 0;
				lowerExtension = 0;
				upperExtension = 0;
				bool extendedDown = false;
				bool extendedUp = false;
				// Each source takes the next run of targets after the previous source. With a 33%
				// chance it also takes one target to the left or right of that run, if such a
				// target exists. It leans the same way as the source before it.
				for (int l = 0; l < _flowGraph[j].Count; l++)
				{
					endIndex = startIndex + connectionCounts[l];
					if (UnityEngine.Random.Range(0f, 1f) < 0.33f)
					{
						if (extendedDown && startIndex > 0)
						{
							extendedDown = true;
							extendedUp = false;
							lowerExtension = -1;
						}
						else if (extendedUp && startIndex + connectionCounts[l] < _flowGraph[j + 1].Count)
						{
							upperExtension = 1;
							extendedDown = false;
							extendedUp = true;
						}
						else if (startIndex + connectionCounts[l] < _flowGraph[j + 1].Count && startIndex > 0)
						{
							if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
							{
								upperExtension = 1;
								extendedDown = false;
								extendedUp = true;
							}
							else
							{
								extendedDown = true;
								extendedUp = false;
								lowerExtension = -1;
							}
						}
						else if (startIndex > 0)
						{
							extendedDown = true;
							extendedUp = false;
							lowerExtension = -1;
						}
						else if (startIndex + connectionCounts[l] < _flowGraph[j + 1].Count)
						{
							upperExtension = 1;
							extendedDown = false;
							extendedUp = true;
						}
					}
					else
					{
						extendedDown = false;
						extendedUp = false;
					}
					// A lowerExtension of -1 adds target startIndex - 1, and an upperExtension of
					// 1 adds target endIndex. Both are reset to 0 before the next source.
					for (int m = startIndex + lowerExtension; m < endIndex + upperExtension; m++)
					{
						_flowGraph[j][l].nextNodes.Add(_flowGraph[j + 1][m].position);
					}
					lowerExtension = 0;
					upperExtension = 0;
					startIndex += connectionCounts[l];
				}
			}
			else
			{
				// When the next layer is narrower, the remainder counts how many sources may still
				// share a target.
				remainder = _flowGraph[j].Count - _flowGraph[j + 1].Count;
				int targetIndex = 0;
				for (int n = 0; n < _flowGraph[j].Count; n++)
				{
					_flowGraph[j][n].nextNodes.Add(_flowGraph[j + 1][targetIndex].position);
					if (UnityEngine.Random.Range(0f, 1f) < 0.33f)
					{
						if (targetIndex < _flowGraph[j + 1].Count - 1 && UnityEngine.Random.Range(0f, 1f) < 0.5f)
						{
							_flowGraph[j][n].nextNodes.Add(_flowGraph[j + 1][targetIndex + 1].position);
						}
						else if (targetIndex > 0)
						{
							_flowGraph[j][n].nextNodes.Add(_flowGraph[j + 1][targetIndex - 1].position);
						}
					}
					// Half the time, while the remainder lasts, the next source reuses the same
					// target. Otherwise it moves on, so every target gets at least one link.
					if (remainder > 0 && UnityEngine.Random.Range(0f, 1f) < 0.5f)
					{
						remainder--;
					}
					else if (targetIndex < _flowGraph[j + 1].Count - 1)
					{
						targetIndex++;
					}
					else
					{
						remainder--;
					}
				}
			}
		}
	}


	/// <summary>
	/// Clears the saved map, stores each node under the key "(layer,index)", marks the run as
	/// ongoing and writes the save to disk.
	/// </summary>
	public void SaveMap()
	{
		runSave.RemoveEntry(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Map.EntryName);
		for (int i = 0; i < _flowGraph.Count; i++)
		{
			for (int j = 0; j < _flowGraph[i].Count; j++)
			{
				runSave.AddData(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.Map.EntryName, "(" + i + "," + j + ")", _flowGraph[i][j]);
			}
		}

		runSave.SetData<BoolType>(DataTable_KEYS.Game.TableName, DataTable_KEYS.Game.GameRunState.EntryName, DataTable_KEYS.Game.GameRunState._Ongoing, new BoolType(true));
		runSave.SaveDatabase();
	}

	/// <summary>
	/// Picks the type for the node at stage x and index y. A special type is skipped if it already
	/// shows up at index y - 1, y or y + 1 of the layer before, or if its NodeData says no more may
	/// spawn. The chance of a special node grows with x.
	/// </summary>
	private FlowNodeType.FlowNodeTypeEnum GetNodeType(int x, int y)
	{
		List<FlowNodeType> previousLayer = _flowGraph[x - 1];
		List<NodeData> candidates = new List<NodeData>();

		candidates.Add(secretData);
		candidates.Add(shopData);
		candidates.Add(specialData);
		candidates.Add(minibossData);

		int start = Mathf.Max(0, y - 1);
		int end = Mathf.Min(previousLayer.Count, y + 2);

		for (int i = start; i < end; i++)
		{
			if (previousLayer[i].flowNodeType == FlowNodeType.FlowNodeTypeEnum.Secret)
			{
				candidates.Remove(secretData);
			}

			if (previousLayer[i].flowNodeType == FlowNodeType.FlowNodeTypeEnum.Shop)
			{
				candidates.Remove(shopData);
			}

			if (previousLayer[i].flowNodeType == FlowNodeType.FlowNodeTypeEnum.Special)
			{
				candidates.Remove(specialData);
			}

			if (previousLayer[i].flowNodeType == FlowNodeType.FlowNodeTypeEnum.Miniboss)
			{
				candidates.Remove(minibossData);
			}
		}


		List<NodeData> nodesToRemove = new List<NodeData>();
		foreach (NodeData item in candidates)
		{
			if (!item.CanSpawn())
			{
				nodesToRemove.Add(item);
			}
		}

		// Exhausted types are gathered first and removed after the loop, because a List must not
		// change while foreach walks it.
		candidates.RemoveAll(data => nodesToRemove.Contains(data));

		if (candidates.Count > 0)
		{
			// Random.Range(0, 10) gives 0 to 9, and x / 2 is integer division. At x = 4 a roll of
			// 4 or more passes, which is 6 in 10. At x = 3 a roll of 5 or more passes, which is 5
			// in 10.
			if ((float)UnityEngine.Random.Range(0, 10) + (float)(x / 2) > 5f)
			{
				int index = UnityEngine.Random.Range(0, candidates.Count);
				candidates[index].currentAmount++;
				return candidates[index].type;
			}

			return FlowNodeType.FlowNodeTypeEnum.Normal;
		}

		return FlowNodeType.FlowNodeTypeEnum.Normal;
	}


	/// <summary>
	/// Inspector setup for one special node type, plus a count of how many of that type GetNodeType
	/// has placed.
	/// </summary>
	[Serializable]
	private class NodeData
	{
		public FlowNodeType.FlowNodeTypeEnum type;
		public bool ignoreAmounts = false;
		public int maxAmount = 3;

		[HideInInspector] public int currentAmount = 0;


		public bool CanSpawn()
		{
			return ignoreAmounts || currentAmount < maxAmount;
		}
	}
}
