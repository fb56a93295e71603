using System;
using System.Collections.Generic;
using Databox;

/// <summary>
/// Databox field for one map node: its kind, its column and row, and the positions of the nodes it
/// leads to in the next column.
/// </summary>
[Serializable]
public class FlowNodeType : DataboxType
{
    public enum FlowNodeTypeEnum
    {
        Normal,
        Miniboss,
        Secret,
        Shop,
        Special,
        Boss,
        // The first node of a new map is a regular stage.
        Stage = Normal,
    }

    public FlowNodeTypeEnum flowNodeType;
    public int stage;
    public SerializableVectorInt2 position;
    public List<SerializableVectorInt2> nextNodes = new List<SerializableVectorInt2>();

    public FlowNodeType() { }

    public FlowNodeType(FlowNodeTypeEnum type, int stage)
    {
        flowNodeType = type;
        this.stage = stage;
    }
}
