using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One coloured path of the map, drawn as a line through nodes or as separate segments.
/// </summary>
public class PathLine : MonoBehaviour
{
    [SerializeField] private LineRenderer linePrefab;

    private Color pathColor = Color.white;
    private readonly List<LineRenderer> lines = new List<LineRenderer>();

    public Color PathColor
    {
        set { pathColor = value; }
    }

    public IReadOnlyList<LineRenderer> Lines => lines;

    /// <summary>
    /// Draws one polyline through the given node objects.
    /// </summary>
    public void ShowGraph(List<GameObject> nodes)
    {
        LineRenderer line = CreateLine();
        line.positionCount = nodes.Count;
        for (int i = 0; i < nodes.Count; i++)
        {
            line.SetPosition(i, nodes[i].transform.position);
        }
    }

    /// <summary>
    /// Draws each segment as its own line.
    /// </summary>
    public void ShowGraph(List<(Vector2, Vector2)> segments)
    {
        foreach ((Vector2 start, Vector2 end) in segments)
        {
            LineRenderer line = CreateLine();
            line.positionCount = 2;
            line.SetPosition(0, start);
            line.SetPosition(1, end);
        }
    }

    private LineRenderer CreateLine()
    {
        LineRenderer line = Instantiate(linePrefab, transform);
        line.startColor = pathColor;
        line.endColor = pathColor;
        lines.Add(line);
        return line;
    }
}
