/*
 * Builds the stage-selection map UI from _mapLoader.FlowGraph: one button per graph node, a
 * relaxation pass that nudges buttons along their edges, and coloured lines drawn along a covering
 * set of start-to-end routes. Start fixes the order: sprite lookup, node buttons with _objDict and
 * _nodeDict, adjacency, forceIterations relaxation steps, path enumeration, offset segments,
 * marking the current stage, then drawing. Nodes are referred to everywhere by their position's
 * ToString, and these string keys tie all tables together. Afterwards the map head is either
 * tweened to the current stage or the next stages are offered; picking one updates the loader and
 * switches scene.
 */
using System.Collections.Generic;
using System.Linq;
using Databox.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MapVisualization : MonoBehaviour
{
    [SerializeField] private MapLoader _mapLoader;

    [SerializeField] private Transform mapHead;
    [SerializeField] private Transform PathContainer;

    [SerializeField] private Transform StageElementsContainer;

    [SerializeField] private PathLine pathlinePrefab;
    [SerializeField] private MapElementButton elementPrefab;

    [SerializeField] private Color[] PathColors;
    /// <summary>
    /// On an edge shared by two paths the lanes sit pathYOffset/2 on either side of the centre
    /// line; with three paths the outer lanes sit a full pathYOffset away.
    /// </summary>
    [SerializeField] private float pathYOffset;//has to be half, is used for up and down
    /// <summary>
    /// In CreatePaths, any edge used by more than this many paths has paths taken off it.
    /// </summary>
    [SerializeField] private int maxParralelEdges = 2;

    [SerializeField] private int forceIterations = 5;
    [SerializeField] private float k = 10.0f;     // Edge force constant
    [SerializeField] private float c = 0.01f;     // Drag coefficient
    [SerializeField] private float t = 0.1f;      // Time step

    [SerializeField] private float borderPercentX = 0.1f;
    [SerializeField] private float borderPercentY = 0.1f;

    [SerializeField] private Sprite[] _sprites;
    [SerializeField] private FlowNodeType.FlowNodeTypeEnum[] _types;

    [SerializeField] private Sprite alreadyDoneIcon;
    [SerializeField] private Sprite visitedBackground;

    /// <summary>
    /// Maps each node type to its icon; filled from the paired _types and _sprites arrays.
    /// </summary>
    private Dictionary<FlowNodeType.FlowNodeTypeEnum, Sprite> _spriteDict;

    /// <summary>
    /// One list of offset segments per drawn path, built by CreateSegmentPaths and read by
    /// VisPaths.
    /// </summary>
    private List<List<(Vector2, Vector2)>> segmentsPaths;
    private List<PathLine> pathLines;


    Dictionary<string, FlowNodeType> _nodeDict;
    Dictionary<string, List<string>> _graph;
    Dictionary<string, GameObject> _objDict;

    /// <summary>
    /// Edges followed during path enumeration; CreatePaths consumes it to decide which paths add
    /// coverage.
    /// </summary>
    HashSet<(string, string)> _neededEdges;
    /// <summary>
    /// For each directed edge (from, to), the paths drawn along it, later sorted by their average
    /// height.
    /// </summary>
    Dictionary<(string, string), List<List<string>>> edgeCount;
    List<List<string>> _paths;

    [SerializeField] private Button goBackButton;
    [SerializeField] private Button startButton;

    /// <summary>
    /// Keeps SetButtonSelected idle until SetUpCurrentLevel has placed the map head and wired the
    /// buttons.
    /// </summary>
    private bool initDoneForSelection;

    /// <summary>
    /// Raised from SetButtonSelected when the choice after a finished stage is shown.
    /// </summary>
    public System.Action OnMapVisualized;

    void Start()
    {
        CreateSpriteDict();
        // CreateStructures needs _spriteDict and fills the tables that every later step indexes
        // into.
        CreateStructures();
        CalculateNeighbors();

        //calculate ideal positions
        for (int i = 0; i < forceIterations; i++)
        {
            // CreateSegmentPaths reads the buttons' anchored positions, so the relaxation has to
            // finish before the paths are built.
            ApplyForces();
        }

        //calculate actual position
        CreatePaths();
        CreateSegmentPaths();

        SetUpCurrentLevel();

        VisPaths();

    }

    void VisualizeMyPaths()
    {
    }

    private void CreateSpriteDict()
    {
        if (_sprites.Length != _types.Length)
        {
            // A length mismatch is only logged; the loop below still runs over _sprites, and a
            // type listed twice makes Dictionary.Add throw.
            Debug.LogError("Sprites array not same dimension as type array");
        }

        _spriteDict = new Dictionary<FlowNodeType.FlowNodeTypeEnum, Sprite>();

        for (int i = 0; i < _sprites.Length; i++)
        {
            _spriteDict.Add(_types[i], _sprites[i]);
        }
    }
    void CalculateNeighbors()
    {
        _graph = new Dictionary<string, List<string>>();

        // Build the adjacency list representation
        foreach (var node in _nodeDict)
        {
            List<string> neighbors = new List<string>();
            foreach (var e in node.Value.nextNodes)
            {
                // Neighbour ids are the next-node positions turned into strings, which must equal
                // the keys used in _objDict.
                neighbors.Add($"{e}");
            }
            _graph.Add(node.Key, neighbors);
        }
    }

    void ApplyForces()
    {
        Dictionary<string, Vector2> applyForces = new Dictionary<string, Vector2>();
        // Initialize forces
        foreach (var vertex in _graph)
        {
            applyForces.Add(vertex.Key, Vector2.zero);
        }

        // Calculate forces for edges
        foreach (var vertex in _graph)
        {
            string vertexId = vertex.Key;
            foreach (var neighborId in vertex.Value)
            {

                float dx = _objDict[neighborId].transform.position.x - _objDict[vertexId].transform.position.x;
                float dy = _objDict[neighborId].transform.position.y - _objDict[vertexId].transform.position.y;
                float distance = Mathf.Sqrt(dx * dx + dy * dy);
                float forceMagnitude = k / (distance * distance);
                // Each edge pulls its two ends together: the full offset (dx, dy) is added to the
                // source and subtracted from the target, then scaled by t below.
                Vector2 force = new Vector2(dx, dy);

                applyForces[vertexId] += force;
                applyForces[neighborId] -= force;

            }
        }

        foreach (var vertexV in _graph)
        {
            string vertexIdV = vertexV.Key;
            foreach (var vertexG in _graph)
            {
                string vertexIdG = vertexV.Key;

                if (vertexIdV != vertexIdG)
                {

                    float dx = _objDict[vertexIdG].transform.position.x - _objDict[vertexIdV].transform.position.x;
                    float dy = _objDict[vertexIdG].transform.position.y - _objDict[vertexIdV].transform.position.y;
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    float forceMagnitude = -k / (distance * distance);
                    Vector2 force = new Vector2(dx, dy);

                    applyForces[vertexIdV] += force;

                }
            }
        }

        // Update vertex positions
        foreach (var vertexPos in _objDict)
        {
            applyForces[vertexPos.Key] *= t;
            // With t = 0.1 and a lone edge from (0,0) to (100,0), the source moves to (10,0) and
            // the target to (90,0).
            vertexPos.Value.transform.position += new Vector3(applyForces[vertexPos.Key].x, applyForces[vertexPos.Key].y, 0);
            applyForces[vertexPos.Key] *= (1 - c); // Damping
        }
    }

    void VisPathsOld()
    {
        pathLines = new List<PathLine>();

        for (int i = 0; i < _paths.Count; i++)
        {
            PathLine line = Instantiate(pathlinePrefab, Vector3.zero, Quaternion.identity, PathContainer);
            line.name = "path" + i;
            line.transform.localPosition = Vector3.zero;

            if (i < PathColors.Length)
            {
                line.PathColor = PathColors[i];
            }
            else
            {
                line.PathColor =
                    new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));//random since not enough colors available
            }

            pathLines.Add(line);

            List<GameObject> list = new List<GameObject>();

            for (int j = 0; j < _paths[i].Count; j++)
            {
                list.Add(_objDict[_paths[i][j]]);
            }

            line.ShowGraph(list);

        }
    }

    void VisPaths()
    {
        pathLines = new List<PathLine>();


        // One line per entry in segmentsPaths. Colours come from PathColors in order and turn
        // random once it runs out. Paths left with no segments are absent, so line i need not
        // match _paths[i].
        for (int i = 0; i < segmentsPaths.Count; i++)
        {
            PathLine line = Instantiate(pathlinePrefab, Vector3.zero, Quaternion.identity, PathContainer);
            line.name = "path" + i;
            line.transform.localPosition = Vector3.zero;

            if (i < PathColors.Length)
            {
                line.PathColor = PathColors[i];
            }
            else
            {
                line.PathColor =
                    new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));//random since not enough colors available
            }

            pathLines.Add(line);

            line.ShowGraph(segmentsPaths[i]);

        }    
    }

    void CreateSegmentPaths()
    {
        // Each path is rated by the mean grid y of its nodes; nodes at y 0, 2 and 4 give a rating
        // of 2.
        Dictionary<List<string>, float> heightRating = new Dictionary<List<string>, float>();

        float currentHeight = 0.0f;
        for (int i = 0; i < _paths.Count; i++)
        {
            currentHeight = 0.0f;
            for (int j = 0; j < _paths[i].Count; j++)
            {
                currentHeight += _nodeDict[_paths[i][j]].position.y;
            }

            heightRating.Add(_paths[i], currentHeight / _paths[i].Count);
        }

        foreach (var edge in edgeCount)
        {
            // Paths on a shared edge are sorted from lowest to highest rating, so a path's index
            // in the list becomes its lane.
            List<List<string>> orderedPaths = edge.Value.OrderBy(p => heightRating[p]).ToList();
            edge.Value.Clear();
            edge.Value.AddRange(orderedPaths);
        }


        //conatins all segments for paths
        List<List<(Vector2, Vector2)>> edgesPath = new List<List<(Vector2, Vector2)>>();
        List<(Vector2, Vector2)> currentEdges;

        for (int i = 0; i < _paths.Count; i++)
        {
            currentEdges = new List<(Vector2, Vector2)>();

            for (int j = 0; j < _paths[i].Count - 1; j++)
            {
                // Edges that CreatePaths took this path off are skipped, so that stretch is drawn
                // only by the paths still listed.
                if (edgeCount[(_paths[i][j], _paths[i][j + 1])].Contains(_paths[i]))
                {
                    Vector2 v1 = _objDict[_paths[i][j]].GetComponent<RectTransform>().anchoredPosition;
                    Vector2 v2 = _objDict[_paths[i][j + 1]].GetComponent<RectTransform>().anchoredPosition;

                    if (edgeCount[(_paths[i][j], _paths[i][j + 1])].Count == 2)
                    {
                        // The perpendicular is (dy, -dx) normalised. For an edge from (0,0) to
                        // (10,0) it is (0,-1), so index 0 moves to y = -pathYOffset/2 and index 1
                        // to +pathYOffset/2.
                        Vector2 orthogonal = new Vector3(v2.y - v1.y, v1.x - v2.x);
                        orthogonal.Normalize();

                        int index = edgeCount[(_paths[i][j], _paths[i][j + 1])].IndexOf(_paths[i]);

                        if (index == 1)
                        {
                            v1 = v1 - orthogonal * pathYOffset / 2.0f;
                            v2 = v2 - orthogonal * pathYOffset / 2.0f;
                        }
                        if (index == 0)
                        {
                            v1 = v1 + orthogonal * pathYOffset / 2.0f;
                            v2 = v2 + orthogonal * pathYOffset / 2.0f;
                        }
                    }

                    // With three paths the middle one (index 1) stays on the centre line and the
                    // outer two move a full pathYOffset either way; any other count leaves the
                    // segment unshifted.
                    if (edgeCount[(_paths[i][j], _paths[i][j + 1])].Count == 3)
                    {
                        Vector2 orthogonal = new Vector3(v2.y - v1.y, v1.x - v2.x);
                        orthogonal.Normalize();

                        int index = edgeCount[(_paths[i][j], _paths[i][j + 1])].IndexOf(_paths[i]);

                        if (index == 2)
                        {
                            v1 = v1 - orthogonal * pathYOffset;
                            v2 = v2 - orthogonal * pathYOffset;
                        }
                        if (index == 0)
                        {
                            v1 = v1 + orthogonal * pathYOffset;
                            v2 = v2 + orthogonal * pathYOffset;
                        }
                    }

                    currentEdges.Add((v1, v2));
                }
            }

            // A path whose edges were all taken away contributes no line.
            if (currentEdges.Count > 0)
            {
                edgesPath.Add(currentEdges);
            }
        }

        segmentsPaths = edgesPath;

    }

    void CreateStructures()
    {
        _objDict = new Dictionary<string, GameObject>();
        _nodeDict = new Dictionary<string, FlowNodeType>();

        // The grid bounds are found first so the whole grid can be scaled into the container minus
        // its borders.
        int minX = int.MaxValue;
        int minY = int.MaxValue;
        int maxX = int.MinValue;
        int maxY = int.MinValue;

        for (int i = 0; i < _mapLoader.FlowGraph.Count; i++)
        {
            for (int j = 0; j < _mapLoader.FlowGraph[i].Count; j++)
            {
                if(_mapLoader.FlowGraph[i][j].position.x > maxX)
                {
                    maxX = _mapLoader.FlowGraph[i][j].position.x;
                }

                if (_mapLoader.FlowGraph[i][j].position.x < minX)
                {
                    minX = _mapLoader.FlowGraph[i][j].position.x;
                }

                if (_mapLoader.FlowGraph[i][j].position.y > maxY)
                {
                    maxY = _mapLoader.FlowGraph[i][j].position.y;
                }

                if (_mapLoader.FlowGraph[i][j].position.y < minY)
                {
                    minY = _mapLoader.FlowGraph[i][j].position.y;
                }
            }
        }

        RectTransform rt = StageElementsContainer.GetComponent<RectTransform>();

        // Usable size divided by grid span: a 1000-wide container with borderPercentX 0.1 leaves
        // 800, and x from 0 to 4 gives sizeX = 200.
        float sizeX = (rt.rect.width * (1 - 2 * borderPercentX)) / (maxX - minX);
        float sizeY = (rt.rect.height * (1 - 2 * borderPercentY)) / (maxY - minY);

        // Half the usable width; continuing the example, x = 0 lands at -400 and x = 4 at 400.
        // Only x is shifted, while y is just scaled.
        float posXOffset = (rt.rect.width * (1 - 2 * borderPercentX)) / 2.0f;

        for (int i = 0; i < _mapLoader.FlowGraph.Count; i++)
        {
            MapElementButton currentButton = null;

            for (int j = 0; j < _mapLoader.FlowGraph[i].Count; j++)
            {
                currentButton = Instantiate(elementPrefab, Vector3.zero, Quaternion.identity, StageElementsContainer);
                currentButton.name = _mapLoader.FlowGraph[i][j].position.ToString();

                Button button = currentButton.GetComponent<Button>();
                button.interactable = false;
                button.enabled = false;

                currentButton.transform.localPosition = new Vector2(_mapLoader.FlowGraph[i][j].position.x * sizeX - posXOffset,
                _mapLoader.FlowGraph[i][j].position.y * sizeY);

                // Every node type used by the graph needs an entry in _spriteDict, or this lookup
                // throws.
                currentButton.SetType(_mapLoader.FlowGraph[i][j].flowNodeType, _spriteDict[_mapLoader.FlowGraph[i][j].flowNodeType]);

                // The name set above is the key in both tables, so two nodes at the same position
                // would make Add throw.
                _objDict.Add(currentButton.name, currentButton.gameObject);
                _nodeDict.Add(currentButton.name, _mapLoader.FlowGraph[i][j]);
            }
        }
    }

    private void SetUpCurrentLevel()
    {
        // The id is assembled as "[x, y]" and has to match the position strings used as keys in
        // CreateStructures.
        string currentLevelId = "[" + _mapLoader.CurrentStage.Item1 + ", " + _mapLoader.CurrentStage.Item2 + "]";

        if (_mapLoader.StageFinished)
        {
            // After a finished stage, the head sits on that stage and its successors become
            // choosable; choosing one calls ContinueToNewNextStage.
            mapHead.transform.position = _objDict[currentLevelId].transform.position;
            MapElementButton mapButton = _objDict[currentLevelId].GetComponent<MapElementButton>();
            mapButton.SetActiveIcon(false);
            mapButton.SetBackground(visitedBackground);

            foreach (SerializableVectorInt2 node in _nodeDict[currentLevelId].nextNodes)
            {
                MapElementButton nextLevelButton = _objDict[node.ToString()].GetComponent<MapElementButton>();
                nextLevelButton.SetActiveToGo(true);
                nextLevelButton.NextLevelCall += ContinueToNewNextStage;
            }

            initDoneForSelection = true;
            return;
        }

        string lastLevelId = "[" + _mapLoader.LastStage.Item1 + ", " + _mapLoader.LastStage.Item2 + "]";

        // Otherwise the head starts on the last stage, is tweened to the current one by
        // ContinueToNextStage, and the Start button gets focus.
        mapHead.transform.position = _objDict[lastLevelId].transform.position;

        MapElementButton currentButton = _objDict[currentLevelId].GetComponent<MapElementButton>();
        currentButton.SetActiveIcon(false);
        currentButton.SetBackground(visitedBackground);

        ContinueToNextStage(currentLevelId);

        startButton.Select();

        initDoneForSelection = true;
    }

    public void SetButtonSelected()
    {
        if (!initDoneForSelection) 
        {
            return;
        }
        if (_mapLoader.StageFinished) 
        {
            string currentLevelId = "[" + _mapLoader.CurrentStage.Item1 + ", " + _mapLoader.CurrentStage.Item2 + "]";

            // Only the first successor is focused before the break. If the stage has no
            // successors, nothing is selected but OnMapVisualized still fires.
            foreach (SerializableVectorInt2 node in _nodeDict[currentLevelId].nextNodes)
            {
                MapElementButton nextLevelButton = _objDict[node.ToString()].GetComponent<MapElementButton>();
                nextLevelButton.GetComponent<Button>().Select();
                break;
            }

            if(OnMapVisualized != null)
            {
                OnMapVisualized();
            }

            return;
        }

        startButton.Select();
        
    }

    private void ContinueToNextStage(string levelName)
    {
        // The one-second tween runs on while the rest of the method continues.
        mapHead.transform.DOMove(_objDict[levelName].transform.position, 1.0f).SetEase(Ease.InOutCubic);

        // The loader is told about the next stage only once; if it already built it, only the
        // map-ready signal is sent.
        if (!_mapLoader.NextStageCreated)
        {
            _mapLoader.SetNextPlayStage(_nodeDict[levelName].flowNodeType, _nodeDict[levelName].position.x);
            _mapLoader.SetCurrentStagePosition(_nodeDict[levelName].position.x, _nodeDict[levelName].position.y);
        }
        BetweenController.instance.MapReady(true);
    }

    private void ContinueToNewNextStage(string levelName)
    {
        goBackButton.gameObject.SetActive(false);
        startButton.gameObject.SetActive(false);

        // Back and Start are hidden first, and the scene switch waits until the head's tween
        // completes.
        mapHead.transform.DOMove(_objDict[levelName].transform.position, 1.0f).SetEase(Ease.InOutCubic).OnComplete(
            () => { SwitchScene(); });

        _mapLoader.SetNextPlayStage(_nodeDict[levelName].flowNodeType, _nodeDict[levelName].position.x);
        _mapLoader.SetCurrentStagePosition(_nodeDict[levelName].position.x, _nodeDict[levelName].position.y);

        // LastStage is read after the loader update above; that stage's successors are switched
        // off and unhooked from this handler.
        string lastLevelId = "[" + _mapLoader.LastStage.Item1 + ", " + _mapLoader.LastStage.Item2 + "]";

        foreach (SerializableVectorInt2 node in _nodeDict[lastLevelId].nextNodes)
        {
            MapElementButton nextLevelButton = _objDict[node.ToString()].GetComponent<MapElementButton>();
            nextLevelButton.SetActiveToGo(false);
            nextLevelButton.NextLevelCall -= ContinueToNewNextStage;
        }

        BetweenController.instance.MapReady(true);

    }

    private void SwitchScene()
    {
        BetweenController.instance.SwitchScene("GeneralLevel");
    }

    void CreatePaths()
    {
        // _paths starts with one empty route that GeneratePaths fills from the first node of
        // FlowGraph[0], adding branch copies as it goes.
        _paths = new List<List<string>>();

        List<string> firstPath = new List<string>();
        _paths.Add(firstPath);

        _neededEdges = new HashSet<(string, string)>();

        GeneratePaths(_mapLoader.FlowGraph[0][0].position.ToString(), firstPath);

        //Remove uncomplete Paths
        List<List<string>> realPaths = new List<List<string>>();
        bool found = false;

        // Greedy covering: a path is kept only if it uses at least one edge that no earlier kept
        // path has claimed. Claimed edges leave _neededEdges as each kept path is scanned, so a
        // path whose edges are all claimed is dropped.
        for (int i = 0; i < _paths.Count; i++)
        {
            found = false;
            for (int j = 1; j < _paths[i].Count; j++)
            {
                if (_neededEdges.Contains((_paths[i][j-1],_paths[i][j])))
                {
                    _neededEdges.Remove((_paths[i][j - 1], _paths[i][j]));
                    found = true;
                }
            }

            if(found)
            {
                realPaths.Add(_paths[i]);
            }
        }

        // Maps every edge of a kept path to the kept paths running through it.
        edgeCount = new Dictionary<(string, string), List<List<string>>>();

        for (int i = 0; i < realPaths.Count; i++)
        {
            for (int j = 0; j < realPaths[i].Count - 1; j++)
            {
                if (!edgeCount.ContainsKey((realPaths[i][j], realPaths[i][j + 1])))
                {
                    edgeCount.Add((realPaths[i][j], realPaths[i][j + 1]), new List<List<string>>());
                }

                edgeCount[(realPaths[i][j], realPaths[i][j + 1])].Add(realPaths[i]);

            }
        }

        // Thinning: walking a path's inner nodes, the path takes itself off any adjacent edge used
        // by more than maxParralelEdges paths. Counts drop as paths leave, so with a limit of 2
        // and four paths on one edge, the first two in order leave and the other two keep it.
        // Two-node paths are never checked.
        for (int i = 0; i < realPaths.Count; i++)
        {
            for (int j = 1; j < realPaths[i].Count - 1; j++)
            {
                if (edgeCount[(realPaths[i][j-1], realPaths[i][j])].Count > maxParralelEdges 
                    && edgeCount[(realPaths[i][j-1], realPaths[i][j])].Contains(realPaths[i]))
                {
                    //its end is in alot edge but start is also
                    if(edgeCount[(realPaths[i][j], realPaths[i][j + 1])].Count > maxParralelEdges
                    && edgeCount[(realPaths[i][j], realPaths[i][j + 1])].Contains(realPaths[i]))
                    {
                        edgeCount[(realPaths[i][j - 1], realPaths[i][j])].Remove(realPaths[i]);
                        edgeCount[(realPaths[i][j], realPaths[i][j + 1])].Remove(realPaths[i]);
                    }
                    else
                    {
                        edgeCount[(realPaths[i][j - 1], realPaths[i][j])].Remove(realPaths[i]);
                    }
                    
                }//no shared anything, so its fine
                else if (edgeCount[(realPaths[i][j], realPaths[i][j + 1])].Count > maxParralelEdges
                    && edgeCount[(realPaths[i][j], realPaths[i][j + 1])].Contains(realPaths[i]))
                {
                    edgeCount[(realPaths[i][j], realPaths[i][j + 1])].Remove(realPaths[i]);
                }
            }
        }

        _paths = realPaths;

    }

    /// <summary>
    /// Depth-first route enumeration. The node is appended to path, and every successor after the
    /// first gets a copy of the route so far, which is added to _paths and walked into. The first
    /// successor extends path itself, and each edge followed is recorded in _neededEdges. A node
    /// with successors n0, n1 and n2 leaves path continuing through n0, plus two new routes through
    /// n1 and n2.
    /// </summary>
    void GeneratePaths(string nodeName, List<string> path)
    {
        path.Add(nodeName);

        for (int i = 1; i < _nodeDict[nodeName].nextNodes.Count; i++)
        {
            List<string> paths = path.Select(v => v).ToList();
            _paths.Add(paths);
            _neededEdges.Add((nodeName, _nodeDict[nodeName].nextNodes[i].ToString()));

            GeneratePaths(_nodeDict[nodeName].nextNodes[i].ToString(), paths);
        }

        if (_nodeDict[nodeName].nextNodes.Count > 0)
        {
            _neededEdges.Add((nodeName, _nodeDict[nodeName].nextNodes[0].ToString()));
            GeneratePaths(_nodeDict[nodeName].nextNodes[0].ToString(), path);
        }

    }

    void OnDrawGizmos()
    {
        // Draw vertices and edges
        Gizmos.color = Color.red;

        // In the editor, draws every kept path as red lines between node objects once Start has
        // built both tables.
        if (_paths != null && _objDict != null)
        {
            for (int i = 0; i < _paths.Count; i++)
            {
                for (int j = 1; j < _paths[i].Count; j++)
                {
                    Gizmos.DrawLine(_objDict[_paths[i][j - 1]].transform.position, _objDict[_paths[i][j]].transform.position);

                }
            }

        }

    }

}
