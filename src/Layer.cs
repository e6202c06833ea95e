/*
 * Keeps the board's drawable paths together with the handle paths that each path stores per node
 * in its bezierList, and answers selection queries over both. It creates, deletes, re-roots and
 * re-bezier-shapes paths and nodes through PathCS, and all of them draw through one shared
 * LineDrawer. It also turns the board into key@value| text and rebuilds paths from that text, both
 * for pasting and for a capped undo/redo list. The history list always starts with an empty entry
 * that stands for a blank board. saveHistory drops any redo entries before appending, and
 * LoadHistory clears the board before reloading an entry.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class Layer
{
    private LineDrawer lineDrawer;
    private GameObject ShperePrefab;
    /// <summary>
    /// Returns the same list instance as Paths, so changes made through either property are seen by
    /// the other.
    /// </summary>
    public List<PathCS> ListPath
    {
        get
        {
            return listPath;
        }
    }
    public List<PathCS> Paths
    {
        get
        {
            return this.listPath;
        }
    }
    private List<PathCS> listPath = new List<PathCS>();
    public Color PathAddColor
    {
        get
        {
            return this.pathAddColor;
        }
        set
        {
            this.pathAddColor = value;
        }
    }
    /// <summary>
    /// Colour passed to every PathCS created by AddPath; it has no effect on paths that already
    /// exist.
    /// </summary>
    private Color pathAddColor;

    /// <summary>
    /// Path shape values written under the PZ key: Closed paths get "Z" and open ones get "C".
    /// ReloadPath closes a path only when the value equals "Z".
    /// </summary>
    private const string OpenPath = "C";
    private const string ClosePath = "Z";
    private const string PpfKey_PC = "PC";
    private const string PpfKey_PZ = "PZ";
    private const string PpfKey_LC = "LC";
    private const string PpfKey_NC = "NC";
    private const string PpfKey_N = "N";
    private const string PpfKey_H = "H";
    private const string PpfKey_R = "R";
    private const string PpfKey_B2 = "B";

    /// <summary>
    /// Delimiters: '@' separates a key from its value, '|' ends each entry, '_' joins key parts and
    /// splits the two handle positions, and ',' separates x from y.
    /// </summary>
    private const char PpfKeyDelimi_1 = '@';
    private const char PpfKeyDelimi_2 = '|';
    private const char PpfKeyDelimi_3 = '_';
    private const char PpfKeyDelimi_4 = ',';

    /// <summary>
    /// Size argument that CreateBezier passes to GetHandlePosition when a path has only two nodes
    /// and so has no outer neighbours.
    /// </summary>
    private const float InitBezierSize = 45f;

    /// <summary>
    /// Counts only the nodes of the main paths; handle nodes held in bezierList are not included.
    /// </summary>
    public int NodeCount
    {
        get
        {
            int count = 0;
            foreach (PathCS subPath in Paths)
            {
                count += subPath.Nodes.Count;
            }
            return count;
        }
    }

    public Layer(LineDrawer lineDrawer, GameObject nodePrefab)
    {
        this.lineDrawer = lineDrawer;
        this.ShperePrefab = nodePrefab;
        // Index 0 holds an empty string that stands for a blank board, so undo can always step
        // back to a board with no paths.
        historyList = new List<string>();
        historyList.Add("");
        historyIndex = 0;
    }

	public void InitBoard()
	{
        // Copies the list first, because RemovePath removes entries from listPath and changing a
        // list while a foreach walks it throws.
        List<PathCS> pathList = new List<PathCS>();
        pathList.AddRange( Paths);

        foreach(PathCS path in pathList)
        {
            this.RemovePath(path);
        }

        // Resets the line buffer to the board frame only, without the centre cross, and redraws
        // it.
        this.lineDrawer.Clear(false);
		this.lineDrawer.Draw();
    }

    /// <summary>
    /// Unlike GetAllSelectedPathNodes, this also collects selected nodes of the handle paths.
    /// </summary>
    public List<GameObject> GetAllSelectedNodes()
    {
        List<GameObject> selectedNodes = new List<GameObject>();
        foreach (PathCS path in Paths)
        {
            foreach (GameObject node in path.Nodes)
            {
                if (node.GetComponent<NodeCS>().IsSelected == true)
                {
                    selectedNodes.Add(node);
                }
            }
            foreach (KeyValuePair<GameObject, PathCS>  hp in path.bezierList)
            {
                PathCS handlePath = hp.Value;
                foreach (GameObject node in hp.Value.Nodes)
                {
                    if (handlePath.IsSelectedNode(node) == true)
                    {
                        selectedNodes.Add(node);
                    }
                }
            }
        }
        return selectedNodes;
    }

    public List<GameObject> GetAllNodes()
    {
        List<GameObject> allNodes = new List<GameObject>();
        foreach (PathCS path in Paths)
        {
            foreach (GameObject node in path.Nodes)
            {
                allNodes.Add(node);
            }
            foreach (KeyValuePair<GameObject, PathCS> hp in path.bezierList)
            {
                // Takes exactly the first two nodes of each handle path, so it expects every
                // handle path to hold a pair.
                allNodes.Add(hp.Value.Nodes[0]);
                allNodes.Add(hp.Value.Nodes[1]);
            }
        }
        return allNodes;
    }



    /// <summary>
    /// Flattens the board so that each main path is followed directly by its handle paths.
    /// </summary>
    public List<PathCS> GetAllPaths()
    {
        List<PathCS> pathList = new List<PathCS>();
        foreach (PathCS path in Paths)
        {
            pathList.Add(path);
            foreach (KeyValuePair<GameObject, PathCS> hp in path.bezierList)
            {
                pathList.Add(hp.Value);
            }
        }
        return pathList;
    }

    public List<GameObject> GetAllSelectedPathNodes()
    {
        List<GameObject> selectedNodes = new List<GameObject>();
        foreach (PathCS path in Paths)
        {
            selectedNodes.AddRange(path.GetSelectedNodes());
        }
        return selectedNodes;
    }

    /// <summary>
    /// Only paths with at least one selected node get an entry, and handle nodes are not included.
    /// </summary>
    public Dictionary<PathCS, List<GameObject>> GetSelectedPathNodes()
    {
        Dictionary<PathCS, List<GameObject>> result = new Dictionary<PathCS, List<GameObject>>();
        foreach (PathCS path in Paths)
        {
            List<GameObject> selectedNodes = path.GetSelectedNodes();
            if (0 < selectedNodes.Count)
            {
                result.Add(path, selectedNodes);
            }
        }
        return result;
    }

    public List<PathCS> GetSelectedPath()
    {
        List<PathCS> result = new List<PathCS>();
        foreach (PathCS path in Paths)
        {
            if (path.IsSelected() == true)
            {
                result.Add(path);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns a node only when exactly one node on the whole board is selected and that node
    /// belongs to a handle path; otherwise it returns null.
    /// </summary>
    public GameObject GetSelectedHandle()
    {
        GameObject Handle = null;
        List<GameObject> selectedNodes = this.GetAllSelectedNodes();
        if (selectedNodes.Count == 1)
        {
            if (selectedNodes[0].GetComponent<NodeCS>().Path.IsHandle == true)
            {
                Handle = selectedNodes[0];
            }
        }
        return Handle;
    }

    public Dictionary<PathCS, List<List<GameObject>>> GetSelctedNodeGroup()
    {
        Dictionary<PathCS, List<List<GameObject>>> result = new Dictionary<PathCS, List<List<GameObject>>>();
        foreach (PathCS path in Paths)
        {
            List<List<GameObject>> nodes = path.GetSelectedGroup();
            if (0 < nodes.Count)
            {
                result.Add(path, nodes);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the group from the first path in list order whose GetOnlyOneSelectedGroup is not
    /// empty, or a new empty list when no path has one.
    /// </summary>
    public List<GameObject> GetFirstSelctedGroup()
    {
        foreach (PathCS path in Paths)
        {
            List<GameObject> ret = path.GetOnlyOneSelectedGroup();
            if (0 < ret.Count)
            {
                return ret;
            }
        }
        return new List<GameObject>();
    }


    public PathCS AddPath()
    {
        PathCS ret = new PathCS(this.lineDrawer, this.pathAddColor, this.ShperePrefab);
        listPath.Add(ret);
        return ret;
    }

    public void RemovePath( PathCS path)
    {
        if (Paths.Contains(path) == true)
        {
            // Walks backwards so that each RemoveNode call takes the last remaining entry while
            // the Nodes list shrinks. A path that is not in this layer is ignored.
            for (int i = path.Nodes.Count - 1; 0 <= i; i--)
            {
                path.RemoveNode(path.Nodes[i]);
            }

            this.listPath.Remove(path);
        }
    }

    public void SetConcatFree()
    {
        foreach (PathCS path in Paths)
        {
            path.IsConcat = false;
        }
    }

    #region Bezier

    /// <summary>
    /// The handle pair is keyed by the back node, the end node of the segment. Arcs on both end
    /// nodes are taken off first, so the segment carries a bezier instead of an arc.
    /// </summary>
    private PathCS AddBezier(GameObject nodeFront, GameObject nodeBack)
    {
        PathCS path = nodeBack.GetComponent<NodeCS>().Path;
        path.RemoveArc(nodeFront);
        path.RemoveArc(nodeBack);
        return path.AddBezier(nodeBack);
    }

    public void CreateBezier(GameObject nodeBack)
    {
        PathCS path = nodeBack.GetComponent<NodeCS>().Path;
        GameObject nodeFront = path.GetPrevNode(nodeBack);
        PathCS bezier = this.AddBezier(nodeFront, nodeBack);

        // A two-node path has no outer neighbours, so each handle is set at a fixed size from its
        // own end toward the other end. Longer paths instead use the node before nodeFront and the
        // node after nodeBack to orient the handles.
        if (path.Nodes.Count == 2)
        {
            bezier.Nodes[0].transform.position = bezier.bezierCs.GetHandlePosition(nodeFront, nodeBack, InitBezierSize);
            bezier.Nodes[1].transform.position = bezier.bezierCs.GetHandlePosition(nodeBack, nodeFront, InitBezierSize);
        }
        else
        {
            bezier.Nodes[0].transform.position = bezier.bezierCs.GetB2HandlePosition(false, path.GetPrevNode(nodeFront), nodeFront, nodeBack);
            bezier.Nodes[1].transform.position = bezier.bezierCs.GetB2HandlePosition(false, path.GetNextNode(nodeBack), nodeBack, nodeFront);
        }

        // Leaves both end nodes of the new bezier segment selected.
        path.SelectNode(nodeBack);
        path.SelectNode(path.GetPrevNode(nodeBack));
    }

    //////////ハンドル角度再設定
    public void CreateB2(List<GameObject> nodes)
    {
        // Expects nodes to be a run of consecutive nodes from one path. hasClosing is true only
        // when every node of a closed path is selected, and then no extra node is added.
        PathCS path = nodes[0].GetComponent<NodeCS>().Path;

        List<GameObject> selectedNodes = new List<GameObject>();
        selectedNodes.AddRange(nodes);
        bool hasClosing = (path.GetSelectedNodeCount() == path.Nodes.Count) && path.Closed;
        if (hasClosing == false)
        {
            // The node after the run is added so that the segment leaving the last selected node
            // also gets handles. For example, an open run [a,b,c] becomes [a,b,c,d].
            selectedNodes.Add(path.GetNextNode(nodes[nodes.Count - 1]));
        }

        // Here nodeBack is the segment's end node and nodeFront is the node before it. Handle 0
        // sits near nodeFront and handle 1 near nodeBack, and each is oriented from the outer
        // neighbour. The flag is false only at the first and last place in the run, unless the run
        // is a whole closed path.
        for (int i = 0; i < selectedNodes.Count; i++)
        {
            GameObject nodeBack = selectedNodes[i];
            GameObject nodeFront = path.GetPrevNode(nodeBack);

            PathCS handle = path.GetHandle(nodeBack);
            if (handle == null)
            {
                handle = this.AddBezier(nodeFront, nodeBack);
            }
            handle.Nodes[0].transform.position = handle.bezierCs.GetB2HandlePosition((i != 0) | hasClosing, path.GetPrevNode(nodeFront), nodeFront, nodeBack);
            handle.Nodes[1].transform.position = handle.bezierCs.GetB2HandlePosition((i != (selectedNodes.Count - 1)) | hasClosing, path.GetNextNode(nodeBack), nodeBack, nodeFront);
        }

        // Marks B2 on every segment but the last. For the open run [a,b,c,d], the segments ending
        // at a, b and c are flagged and the one ending at d keeps plain handles.
        for (int i = 0; i < selectedNodes.Count - 1; i++)
        {
            path.bezierList[selectedNodes[i]].bezierCs.B2 = true;
        }

        if (hasClosing == true)
        {
            path.bezierList[selectedNodes[selectedNodes.Count - 1]].bezierCs.B2 = true;
        }
    }

    public void CreateB3(List<GameObject> result)
    {
        PathCS path = result[0].GetComponent<NodeCS>().Path;

        // Unlike CreateB2, no node is appended, no B2 flag is set, and the first node's incoming
        // segment is skipped unless the whole closed path is selected. For an open [a,b,c], only
        // the segments ending at b and c are shaped.
        int start = 1;
        bool hasClosing = (path.GetSelectedNodeCount() == path.Nodes.Count) && path.Closed;
        if (hasClosing == true)
        {
            start = 0;
        }
        for (int i = start; i < result.Count; i++)
        {
            GameObject nodeBack = result[i];
            GameObject nodeFront = path.GetPrevNode(nodeBack);

            PathCS handle = path.GetHandle(nodeBack);
            if (handle == null)
            {
                handle = this.AddBezier(nodeFront, nodeBack);
            }

            handle.Nodes[0].transform.position = handle.bezierCs.GetB2HandlePosition((i != 0) | hasClosing, path.GetPrevNode(nodeFront), nodeFront, nodeBack);
            handle.Nodes[1].transform.position = handle.bezierCs.GetB2HandlePosition((i != (result.Count - 1)) | hasClosing, path.GetNextNode(nodeBack), nodeBack, nodeFront);
        }
    }

    #endregion

    /// <summary>
    /// Returns null both when nothing is selected and when a second selected node is found; the
    /// scan stops at that second node.
    /// </summary>
    public GameObject GetOnlyOneSelectedNode()
    {
        GameObject Selected = null;
        foreach (PathCS path in Paths)
        {
            foreach (GameObject node in path.Nodes)
            {
                if (path.IsSelectedNode(node) == true)
                {
                    if (Selected == null)
                    {
                        Selected = node;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            foreach (KeyValuePair<GameObject, PathCS> hp in path.bezierList)
            {
                PathCS handlePath = hp.Value;
                foreach (GameObject node in hp.Value.Nodes)
                {
                    if (handlePath.IsSelectedNode(node) == true)
                    {
                        if (Selected == null)
                        {
                            Selected = node;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
        }

        return Selected;
    }

    /// <summary>
    /// Toggles the node's selection and sets the selection of its handles to the same new state.
    /// </summary>
    public void ChangeNodeSelect(GameObject go)
    {
        if (go != null)
        {
            PathCS path = go.GetComponent<NodeCS>().Path;
            if (path.IsSelectedNode(go) == true)
            {
                path.UnSelectNode(go);
                path.SetSelectHandle(go, false);
            }
            else
            {
                path.SelectNode(go);
                path.SetSelectHandle(go, true);
            }
        }
    }

    public void UnSelectAllNode()
    {
        foreach (PathCS path in Paths)
        {
            path.SetAllNodeSelect(false);
            foreach (KeyValuePair<GameObject, PathCS> hp in path.bezierList)
            {
                PathCS handlePath = hp.Value;
                handlePath.SetAllNodeSelect(false);
            }
        }
    }

    public void UnSelectAllHandle()
    {
        foreach (PathCS path in Paths)
        {
            foreach (KeyValuePair<GameObject, PathCS> hp in path.bezierList)
            {
                PathCS handlePath = hp.Value;
                // Clears only the two handle nodes of each pair and leaves main path nodes as they
                // are.
                handlePath.UnSelectNode(handlePath.Nodes[0]);
                handlePath.UnSelectNode(handlePath.Nodes[1]);
            }
        }
    }

    /// <summary>
    /// Names nodes n_&lt;path&gt;_&lt;node&gt;, and handle paths take the next path numbers right
    /// after their owning path. For a 3-node path with one bezier, the nodes become n_0_0 to n_0_2,
    /// the handles n_1_0 and n_1_1, and the next main path starts at n_2.
    /// </summary>
    public void RenameNode()
    {
        int index1 = -1;
        foreach (PathCS path in Paths)
        {
            index1++;
            int index2 = -1;
            foreach (GameObject node in path.Nodes)
            {
                index2++;
                node.name = "n_" + index1.ToString() + "_" + index2.ToString();
            }
            foreach (KeyValuePair<GameObject, PathCS> hp in path.bezierList)
            {
                index1++;
                index2 = -1;
                foreach (GameObject node in hp.Value.Nodes)
                {
                    index2++;
                    node.name = "n_" + index1.ToString() + "_" + index2.ToString();
                }
            }
        }
    }

    public void RemoveNodes(PathCS path, List<GameObject> nodes)
    {
        // A path left with fewer than two nodes is removed whole. For example, removing 2 of 3
        // nodes leaves 1, so the path is deleted.
        if (path.Nodes.Count - nodes.Count < 2)
        {
            RemovePath(path);
        }
        else
        {
            foreach (GameObject node in nodes)
            {
                this.RemoveNodes(path, node);
            }
        }
    }

    /// <summary>
    /// A path of two nodes or fewer is removed whole rather than shrunk.
    /// </summary>
    public void RemoveNodes(GameObject node)
    {
        PathCS path = node.GetComponent<NodeCS>().Path;
        if (path.Nodes.Count <= 2)
        {
            RemovePath(path);
        }
        else
        {
            this.RemoveNodes(path, node);
        }
    }

    public void RemoveNodes(PathCS path, GameObject node)
    {
        // Takes off the node's arc and the bezier on both segments next to it before the node
        // itself goes, so no arc or handle is left pointing at a removed node.
        path.RemoveArc(node);

        GameObject nodeFront = path.GetPrevNode(node);
        GameObject nodeBack = path.GetNextNode(node);
        path.RemoveBezier(nodeFront, node);
        path.RemoveBezier(node, nodeBack);
        if (nodeBack == null)
        {
            path.RemoveArc(nodeFront);
        }
        if (nodeFront == null)
        {
            path.RemoveArc(nodeBack);
        }

        path.RemoveNode(node);
    }


    public void RemoveNodes(List<GameObject> nodes)
    {
        PathCS path = nodes[0].GetComponent<NodeCS>().Path;
        if (path.Nodes.Count - nodes.Count < 2)
        {
            RemovePath(path);
        }
        else
        {
            foreach (GameObject node in nodes)
            {
                this.RemoveNodes(path, node);
            }
        }
    }

    public void RemoveNodes(Dictionary<PathCS, List<GameObject>> target)
    {
        foreach (KeyValuePair<PathCS, List<GameObject>> hp in target)
        {
            this.RemoveNodes(hp.Key, hp.Value);
        }
    }

    /// <summary>
    /// Paths to delete are collected and removed after the loop, because RemovePath changes
    /// listPath while the foreach walks it.
    /// </summary>
    public void RemoveNodes()
    {
        List<PathCS> removePath = new List<PathCS>();
        foreach (PathCS path in Paths)
        {
            List<GameObject> nodes = path.GetSelectedNodes();
            if (path.Nodes.Count - nodes.Count < 2)
            {
                removePath.Add(path);
            }
            else
            {
                foreach (GameObject node in nodes)
                {
                    this.RemoveNodes(path, node);
                }
            }
        }
        foreach (PathCS path in removePath)
        {
            RemovePath(path);
        }
    }

    #region Storage

    /// <summary>
    /// Writes PZ and LC, then N and optional R, H and B entries for each node, and finally NC. With
    /// a beginNode, only the nodes from that node to the end of the list are written, numbered
    /// again from 0. Null writes them all. NC always equals the number of nodes written.
    /// </summary>
    public string GetSerializeDataPath(string pathIndex, PathCS path, GameObject beginNode = null)
    {
        string serializedData = "";
        string pathIndexStr = PpfKeyDelimi_3 + pathIndex;

        serializedData += GetStringLinePZLC(pathIndexStr, path);

        int nodeIndex = -1;
        bool start = false;
        if (beginNode == null)
        {
            start = true;
        }

        foreach (GameObject node in path.Nodes)
        {
            if (node == beginNode)
            {
                start = true;
            }
            if (start == true)
            {
                nodeIndex++;
                serializedData += GetSerializeDataNode(node, pathIndex, nodeIndex.ToString());
            }
        }
        serializedData += GetKeyValueLine(PpfKey_NC + pathIndexStr, (nodeIndex + 1).ToString());
        return serializedData;
    }



    /// <summary>
    /// Rebuilds the path so that its node order starts at newBeginNode. It walks GetNextNode once
    /// for each node, serializes that order as path "0", removes the original and reloads it.
    /// Callers must use the returned path, which holds newly created nodes.
    /// </summary>
    public  PathCS RemoveClonePath( GameObject newBeginNode )
    {
        string serializedData = "";

        PathCS path = newBeginNode.GetComponent<NodeCS>().Path;
        int nodeCount = path.Nodes.Count;
        
        GameObject now = newBeginNode;
        List<GameObject> wk = new List<GameObject>();
        wk.Add(now);
      
        for (int i = 1; i < nodeCount; i ++)
        {
            now = path.GetNextNode(now);
            wk.Add(now);
        }

        string pathIndexStr = "_0";
        serializedData += GetStringLinePZLC(pathIndexStr, path);

        for (int i = 0; i < nodeCount; i++)
        {
            serializedData += GetSerializeDataNode(wk[i], "0", i.ToString());
        }

        serializedData += GetKeyValueLine(PpfKey_NC + pathIndexStr, nodeCount.ToString());

        RemovePath(path);

        PathCS ret = AddNodeFromText(serializedData, Vector2.zero,null);
        ret.Commit(false);
        return ret;
      
    }

    /// <summary>
    /// Produces, for example, PC@1|PZ_0@C|LC_0@...|N_0_0@x,y|N_0_1@x,y|NC_0@2|. An empty board
    /// gives an empty string, which matches the blank history entry.
    /// </summary>
    public string GetSerializeData()
    {
        string serializedData = "";
        if (0 < listPath.Count)
        {
            serializedData += GetKeyValueLine(PpfKey_PC, listPath.Count.ToString());

            for (int i = 0; i < Paths.Count; i++)
            {
                serializedData += GetSerializeDataPath(i.ToString(), Paths[i] ,null);
            }
        }
        return serializedData;
    }

    private string GetKeyValueLine(string key, string value)
    {
        return key + PpfKeyDelimi_1 + value + PpfKeyDelimi_2;
    }

    private string GetStringLinePZLC(string pKey, PathCS path )
    {
        string lineShape = path.Closed ? ClosePath : OpenPath;
        string serializedData = "";

        serializedData += GetKeyValueLine(PpfKey_PZ + pKey, lineShape);
        serializedData += GetKeyValueLine(PpfKey_LC + pKey, ComCs.GeRgbText(path.StrokeColor));

        return serializedData;
    }


    /// <summary>
    /// The B entry only marks a flag, since ReloadPath checks whether the key is present and
    /// ignores its value.
    /// </summary>
    private string GetSerializeDataNode(GameObject node, string pathIndex, string nodeIndex)
    {
        string serializedData = "";
        PathCS path = node.GetComponent<NodeCS>().Path;

    
        string pKey = PpfKeyDelimi_3 + pathIndex + PpfKeyDelimi_3 + nodeIndex;

        ////////////Node
        serializedData += GetKeyValueLine( PpfKey_N + pKey, GetPositionString(node));
        if (path.IsArcNode(node) == true)
        {
            float radius = path.arcList[node].radius;
            serializedData += GetKeyValueLine( PpfKey_R + pKey, radius.ToString(CultureInfo.InvariantCulture));
        }
        if (path.IsBezierNode(node) == true)
        {
            PathCS handle = path.GetHandle(node);
            string value = "";
            value += GetPositionString(handle.Nodes[0]);
            value += PpfKeyDelimi_3;
            value += GetPositionString(handle.Nodes[1]);
            serializedData += GetKeyValueLine( PpfKey_H + pKey, value);
        }
        if (path.IsB2Node(node) == true)
        {
            serializedData += GetKeyValueLine( PpfKey_B2 + pKey, "B") ; 
        }
        return serializedData;
    }

    private string GetHandlePathNodesPositionString(PathCS handle)
    {
        string value = "";
        value += GetPositionString(handle.Nodes[0]);
        value += PpfKeyDelimi_3;
        value += GetPositionString(handle.Nodes[1]);
        return value;
    }

    /// <summary>
    /// Writes "x,y" and drops z, so ReloadPath puts every node at z = 0.
    /// </summary>
    private string GetPositionString(GameObject node)
    {
        string value = "";
      
        value += node.transform.position.x.ToString(CultureInfo.InvariantCulture) + PpfKeyDelimi_4;

        value += node.transform.position.y.ToString(CultureInfo.InvariantCulture);

        return value;
    }


    /// <summary>
    /// Requires a PC entry, and adds the paths to the board without clearing the existing ones;
    /// LoadHistory calls InitBoard first.
    /// </summary>
    public List<PathCS> loadFromText(string pathLines)
    {
        List<PathCS> ret = new List<PathCS>();

        Dictionary<string, string> wkDict = GetPathList(pathLines);
        int pathCount = int.Parse(wkDict[PpfKey_PC]);
        for (int pathIndex = 0; pathIndex < pathCount; pathIndex++)
        {
            ret.Add(ReloadPath(pathIndex.ToString(), wkDict, Vector2.zero, null));
        }

        return ret;
    }

    /// <summary>
    /// Always reads the entries of path "0" and shifts every node and handle position by
    /// setPosition. When basePath is given, the nodes are appended to it instead of to a new path.
    /// </summary>
    public PathCS AddNodeFromText(string pathData,Vector3 setPosition = default, PathCS basePath = null)
    {
        PathCS ret = null;
        if (pathData != "")
        {
            ret  = ReloadPath("0", GetPathList(pathData), setPosition, basePath);
            ret.IsConcat = false;
        }
        return ret;
    }


    private PathCS ReloadPath(string pathIndex, Dictionary<string,string> dict, Vector3 pastePosition, PathCS basePath)
    {
        PathCS path = null;
        if (basePath == null)
        {
            path = this.AddPath();
        }
        else
        {
            path = basePath;
        }

        Dictionary<GameObject, string> arcData = new Dictionary<GameObject, string>();
        Dictionary<GameObject, string> bezierData = new Dictionary<GameObject, string>();
        Dictionary<GameObject, PathCS> bezierB2 = new Dictionary<GameObject, PathCS>();
        string pKey = PpfKeyDelimi_3 + pathIndex;  
        // Paths with one node or none get no nodes and no shape or colour. The path object created
        // for them still stays in the layer.
        int nodeCount = int.Parse(dict[PpfKey_NC + pKey]); 
 
        if (1 < nodeCount) //node Count
        {
            string PZ = dict[PpfKey_PZ + pKey]; // Z
            for (int j = 0; j < nodeCount; j++)
            {
                string jKey = pKey + PpfKeyDelimi_3 + j.ToString();

                string pathNodeKeyH = PpfKey_H  + jKey;
                string pathNodeKeyB2 = PpfKey_B2 + jKey;
                string pathkeyR = PpfKey_R  + jKey;

                // Nodes are created first, and their R, H and B keys are only noted here. Arcs and
                // beziers are applied after all nodes exist, because they depend on the node's
                // neighbours along the path.
                GameObject node = path.AddPathNode( GetVector3Value(dict[PpfKey_N + jKey], pastePosition)  );

                if (dict.ContainsKey(pathNodeKeyH) == true)  //Handle
                {
                    bezierData.Add(node, pathNodeKeyH); 
                }

                if (dict.ContainsKey(pathNodeKeyB2) == true)  //B2
                {
                    bezierB2.Add(node, null); 
                }

                if (dict.ContainsKey(pathkeyR) == true)  //arc
                {
                    arcData.Add(node, pathkeyR);
                }
                 
            }
            string wkLC = "";
            if (dict.ContainsKey(PpfKey_LC + pKey))
            {
                wkLC = dict[PpfKey_LC + pKey];
            }

            // Uses red when the LC entry is missing, since wkLC then stays empty.
            path.StrokeColor = ComCs.GetColor(wkLC, Color.red);
            path.SetEditingPathCommit(PZ.Equals(ClosePath));
        }

        foreach (KeyValuePair<GameObject, string> hp in arcData) //R
        {
            GameObject node = hp.Key;
            float value = float.Parse(dict[hp.Value], CultureInfo.InvariantCulture);
            node.GetComponent<NodeCS>().Path.AddArc(node, value);
           
        }

        foreach (KeyValuePair<GameObject, string> hp in bezierData)
        {
            GameObject node = hp.Key;
            string[] wk = dict[hp.Value].Split(PpfKeyDelimi_3);
            Vector3 position1 = GetVector3Value(wk[0], pastePosition);
            Vector3 position2 = GetVector3Value(wk[1], pastePosition);  
            PathCS bzPath = path.AddBezier(node);
            bzPath.Nodes[0].transform.position = position1;
            bzPath.Nodes[1].transform.position = position2;

            if (bezierB2.ContainsKey(node))
            {
                bezierB2[node] = bzPath;
            }
        }

        // B2 is set last and applies to the handle pair created for the same node in the loop
        // above.
        foreach (KeyValuePair<GameObject, PathCS> hp in bezierB2)
        {
            hp.Value.bezierCs.B2 = true;
        }

        return path;
    }

    /// <summary>
    /// Parses "x,y" and adds the paste offset. For example, "10,5" with an offset of (2,3) gives
    /// (12,8,0).
    /// </summary>
    private Vector3 GetVector3Value(string value, Vector3 pastePosition)
    {
        string[] values = value.Split(PpfKeyDelimi_4);
        Vector3 ret = new Vector3(
            float.Parse(values[0], CultureInfo.InvariantCulture) + pastePosition.x,
            float.Parse(values[1], CultureInfo.InvariantCulture) + pastePosition.y,
            0);
        return ret;
    }

    /// <summary>
    /// next is added to historyIndex, so -1 steps back and +1 steps forward. An out-of-range step
    /// changes nothing on the board. The result is true only when a non-empty entry was loaded.
    /// </summary>
    public bool LoadHistory(int next)
    {
        string pathHistoryText = "";
        int listCount = this.historyList.Count;
        int nextIndex = this.historyIndex + next;
        if (-1 < nextIndex && nextIndex < listCount)
        {
            this.historyIndex = nextIndex;
            pathHistoryText = this.historyList[this.historyIndex];
            this.InitBoard();
            if (pathHistoryText != "")
            {
                this.loadFromText(pathHistoryText);
            }
        }

        return pathHistoryText != "";
    }

    /// <summary>
    /// Example: history ["",A,B] at index 2; undo loads A, then saving C removes B and gives
    /// ["",A,C] at index 2.
    /// </summary>
    public void saveHistory()
    {
        // Entries after the one on screen are redo steps, which a new entry replaces; this also
        // holds on the blank first entry, whose text can't be told from other blank entries.
        this.historyList.RemoveRange(this.historyIndex + 1, this.historyList.Count - 1 - this.historyIndex);
        // The text is taken before paths with fewer than two nodes are removed, so such paths are
        // still in the saved entry.
        string serializedData = this.GetSerializeData();
        List<PathCS> removePath = new List<PathCS>();
        foreach (PathCS path in Paths)
        {
            if ( path.Nodes.Count < 2)
            {
                Debug.Log("保存前チェック");
                removePath.Add(path);
            }
        }
        foreach (PathCS path in removePath)
        {
            this.RemovePath(path);
        }

        this.RenameNode();
        this.AddHistory(serializedData);
    }

    public void AddHistory(string serializedData)
    {
        // An unchanged board adds no entry. Once the list holds historyMax entries, the oldest is
        // dropped to make room, including the blank starting entry.
        string strLast = historyList[historyList.Count - 1];
        if (serializedData != strLast)
        {
            if (historyMax <= historyList.Count)
            {
                this.historyList.RemoveAt(0);
            }
            this.historyList.Add(serializedData);
        }
        this.historyIndex = historyList.Count - 1;
    }

    private List<string> historyList;
    private int historyIndex = -1;
    private int historyMax = 30; // 30

    private Dictionary<string, string> GetPathList(string pathLines)
    {
        Dictionary<string, string> wkDict = new Dictionary<string, string>();

        List<string> wkLines = new List<string>(pathLines.Split(PpfKeyDelimi_2));
     
        // The last part is skipped because the text ends with '|', which leaves an empty part
        // after the split. A repeated key makes Dictionary.Add throw.
        for (int i = 0; i < wkLines.Count - 1; i++)
        {
            string[] keyValues = wkLines[i].Split(PpfKeyDelimi_1);
            wkDict.Add(keyValues[0], keyValues[1]);
        }
        return wkDict;
    }

    #endregion

    #region History
    public bool IsUndo()
    {
        // Undo is off at index 0, which is the blank starting entry or, after trimming, the oldest
        // entry kept.
        return this.historyIndex != 0;
    }

    public bool IsRedo()
    {
        return this.historyIndex < this.historyList.Count - 1;
    }



    #endregion

}
