/*
 * Keeps an ordered list of node GameObjects that form an outline, plus two side tables keyed by
 * node: arcList for rounded corners and bezierList for curved segments, where each curve owns a
 * two-node handle PathCS. The editing methods (add, insert, remove, reverse, rotate) keep these
 * tables in step with the node order, because a curve's key depends on which node comes second in
 * its segment. Selection state lives on each node's NodeCS and is read to colour segments and to
 * group runs of selected nodes. Draw recomputes which arcs fit, sends segments to the LineDrawer
 * and rebuilds drawPoints, so drawPoints is only current right after a Draw call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class PathCS
{
    private LineDrawer lineDrawer = null;
    private Color strokeColor = Color.black;
    private GameObject ShperePrefab;

    /// <summary>
    /// Rebuilt from scratch on every Draw call: the first point, then every arc, curve or straight
    /// end point, with near-duplicates dropped by addstlpoint. A handle path or a path with fewer
    /// than two nodes leaves it empty.
    /// </summary>
    public List<Vector3> drawPoints = new List<Vector3>();

    public Color StrokeColor
    {
        get { return strokeColor; }
        set { strokeColor = value; }
    }

    private const float pathNormalLineWidth = 3;
    private const float pathGuideLineWidth = 1;

    /// <summary>
    /// Each key is the back node of a curved segment, the later of its two nodes in path order. The
    /// value is that segment's handle path, whose bezierCs is set. A segment from B to C is
    /// therefore found under C, and this is why reversing or rekeying must move entries.
    /// </summary>
    public Dictionary<GameObject, PathCS> bezierList = new Dictionary<GameObject, PathCS>();
    /// <summary>
    /// Clear() and re-Add() are used on reorder instead of replacing the list, so the instance
    /// returned by Nodes, including the one GetSelectedGroup hands out, always stays the live list.
    /// </summary>
    private List<GameObject> pathNodes = new List<GameObject>();

    public List<GameObject> Nodes
    {
        get { return pathNodes; }
    }

    /// <summary>
    /// When true, Draw uses the selected-path colour even if no node is selected.
    /// </summary>
    private bool isConcat = false;
    public bool IsConcat
    {
        get { return isConcat; }
        set { isConcat = value; }
    }

    /// <summary>
    /// Set only by Commit and cleared by RemoveNode when a node count of two is reached;
    /// GetPrevNode, GetNextNode and Draw wrap around only while it is true.
    /// </summary>
    private bool closed = false;
    public bool Closed
    {
        get { return closed; }
    }


    /// <summary>
    /// Non-null only on a handle path made by AddBezier; it makes IsHandle true and makes Draw
    /// return without drawing.
    /// </summary>
    public BezierCs bezierCs = null;
    public bool IsHandle
    {
        get
        {
            return bezierCs != null;
        }
    }

    public Dictionary<GameObject, ArcLineCs> arcList = null;

    public PathCS( LineDrawer lineDrawer, Color color, GameObject nodePrefab)
    {
        this.lineDrawer = lineDrawer;
        this.strokeColor = color;
        this.ShperePrefab = nodePrefab;
        this.arcList = new Dictionary<GameObject, ArcLineCs>();
        this.isConcat = false;
        this.bezierCs = null;
    }

    ///////////////////////////////////////////////////////
    public void Commit(bool closed)
    {
        if( closed)
        {
            // A closed outline is reordered whenever ComCs.IsLeftPolygon reports true for its
            // nodes, so every closed path is stored with the winding that check does not flag;
            // curve keys are remapped by ReverseNodeList as part of that.
            if( ComCs.IsLeftPolygon( this.Nodes))
            {
                ReverseNodeList();
            }
        }

        this.closed = closed;
    }

    public void RemoveNode( GameObject node)
    {
        // Arcs and curves are dropped while the node is still in pathNodes, because RemoveBezier
        // finds the front node through GetPrevNode, which scans the current list. Only the curve
        // keyed on this node is removed.
        RemoveArc(node);
        RemoveBezier(node);
        pathNodes.Remove(node);
        GameObject.Destroy(node);

        // A two-node loop would retrace a single edge, so the path falls back to open.
        if( pathNodes.Count.Equals( 2) && this.closed)
        {
            this.closed = false;
        }
    }

    /// <summary>
    /// Destroys the two handle spheres; the handle PathCS itself is released when the caller
    /// removes it from bezierList.
    /// </summary>
    private void RemoveHandlePath( PathCS handle)
    {
        GameObject.Destroy(handle.Nodes[0]);
        GameObject.Destroy(handle.Nodes[1]);
    }

    /////////////////////////////////////////////////
    // ノードの追加
    private void AddInsertNode( int index, Vector3 position,  GameObject nodeSphere)
    {
        // スケール:0, 位置をセット
        nodeSphere.transform.localScale = new Vector3(0,0,0);
        // The sphere starts at scale zero and is placed at the given position; NodeCS is attached
        // and pointed back at this path so node-level code can reach its owner.
        nodeSphere.transform.position = position; 
                                                               // ノードコンポ追加、パス情報設定
        nodeSphere.AddComponent<NodeCS>();
        nodeSphere.GetComponent<NodeCS>().SetParetnt(this);

        // An index of -1 means append. Any other index inserts in front of the node that held it,
        // so the new node gets that index.
        if ( -1 == index)
        {
            // リストに追加
            pathNodes.Add(nodeSphere);
        }
        else
        {
            pathNodes.Insert( index, nodeSphere);
        }
    }

    public GameObject AddPathNode(Vector3 position)
    {
        // Every node, including the two handle nodes made in AddBezier, is an instance of the same
        // prefab.
        GameObject nodeSphere = GameObject.Instantiate(ShperePrefab);
        AddInsertNode(-1, position, nodeSphere);
        return nodeSphere;

    }

    // ノードの追加
    public GameObject AddPathNode(GameObject node, Vector3 position)
    {
        // もとに戻す方向へ追加する場合はパス反転。
        if ( node == pathNodes[0])
        {
            // New nodes are always appended at the end, so extending from the first node reverses
            // the order first. For [A,B,C] extended from A, the list becomes [C,B,A,new], which
            // keeps new next to A.
            ReverseNodeList();
        }
        return AddPathNode(position);
    }

    private void InsertNode( int index, Vector3 position, GameObject nodeSphere)
    {
        AddInsertNode(index, position, nodeSphere);

    }

    public GameObject InsertNode( GameObject backNode, Vector3 position)
    {
        // The new node goes in front of backNode. If backNode is not in the list, IndexOf gives -1
        // and the node is appended instead.
        int index = pathNodes.IndexOf(backNode);

        GameObject nodeSphere = GameObject.Instantiate(ShperePrefab);
        InsertNode(index, position, nodeSphere);

        return nodeSphere;

    }

    public List<GameObject> GetSelectedNodes()
    {
        List<GameObject> nodes = new List<GameObject>();

        foreach (GameObject node in pathNodes)
        {
            if (node.GetComponent<NodeCS>().IsSelected)
            {
                nodes.Add(node);
            }
        }

        return nodes;
    }


    // Nodeのリストの並びを再設定
    public void ResetNodeIndex(int newFirstIndex)
    {
        // Rotates the list so that newFirstIndex becomes index 0 while the cyclic order is kept.
        // For [A,B,C,D] with 2, the result is [C,D,A,B]; 0 leaves the order unchanged.
        List<GameObject> tmpNodes = new List<GameObject>();

        for (int i = newFirstIndex; i < pathNodes.Count; i++)
        {
            tmpNodes.Add(pathNodes[i]);
        }

        for (int i = 0; i < newFirstIndex; i++)
        {
            tmpNodes.Add(pathNodes[i]);
        }

        pathNodes.Clear();
        foreach( GameObject node in tmpNodes)
        {
            pathNodes.Add(node);
        }
    }


    // パスワインディングを反転
    public void ReverseNodeList()
    {
        Dictionary<GameObject, PathCS> newBezierList = new Dictionary<GameObject, PathCS>();

        // Bezieのキーノード変更処理
        foreach ( GameObject node in pathNodes)
        {
            // Keys are worked out before the order changes, because GetPrevNode reads the current
            // order. For [A,B,C] with a curve under C (segment B→C), the new key is B; after
            // reversal the list is [C,B,A] and B is again the back node of that segment.
            // bezierCs.Reverse swaps the control points to match.
            if( IsBezierNode( node))
            {
                PathCS handle = bezierList[node];
                handle.bezierCs.Reverse(); // cps 入れ替え
                newBezierList.Add( GetPrevNode(node), handle);
            }
        }

        // Bezier辞書情報のキー入れ替え
        bezierList.Clear();
        // A fresh dictionary is built and copied back, because rekeying in place could collide
        // with a key that has not yet been moved.
        foreach( KeyValuePair<GameObject, PathCS> kvp in newBezierList)
        {
            bezierList.Add(kvp.Key, kvp.Value);
        }

        // パス順序入れ替え
        List<GameObject> tmpNodes = new List<GameObject>();
        int baseCnt = pathNodes.Count;
        for (int i = 0; i < baseCnt; i++)
        {
            tmpNodes.Add( pathNodes[ baseCnt - 1 - i]);
        }
        pathNodes.Clear();

        foreach (GameObject node in tmpNodes)
        {
            pathNodes.Add(node);
        }
    }



    // 指定位置がパスのコーナーか
    public bool IsCorner(GameObject node)
    {

        // On a closed path every node is a corner; on an open one only the two ends are not.
        if (Closed)
        {
            return true;
        }
        else if (IsBeginOrEnd(node))
        {
            return false;
        }

        return true;
    }

    public float GetAngle(GameObject node)
    {
        // Returns 0 when either neighbour is missing, which happens only at the ends of an open
        // path.
        float angle = 0;
        GameObject prevNode = GetPrevNode(node);
        GameObject nextNode = GetNextNode(node);

        if (prevNode != null && nextNode != null)
        {
            angle = ComCs.GetAngle(prevNode, node, nextNode);
        }

        return angle;
    }

    public bool IsBegin(GameObject node)
    {
        return GetBeginNode() == node;
    }

    public bool IsEnd(GameObject node)
    {
        return GetEndNode() == node;
    }

    public bool IsBeginOrEnd(GameObject node)
    {
        return IsBegin(node) || IsEnd(node);
    }

    /// <summary>
    /// Unlike IsBeginOrEnd, this is false for every node of a closed path, where the first and last
    /// nodes are ordinary corners.
    /// </summary>
    public bool IsEdge(GameObject node)
    {
        return (IsBegin(node) || IsEnd(node)) && !closed;
    }

    // Path始点
    public GameObject GetBeginNode()
    {
        // Assumes at least one node; an empty path throws here, and so do the callers that rely on
        // it.
        return pathNodes[0];
    }

    // Path始点の取得
    public NodeCS GetBeginNodeCS()
    {
        return pathNodes[0].GetComponent<NodeCS>();
    }

    // Path終点
    public GameObject GetEndNode()
    {
        return pathNodes[pathNodes.Count - 1];
    }

    // Path終点の取得
    public NodeCS GetEndNodeCS()
    {
        return pathNodes[pathNodes.Count - 1].GetComponent<NodeCS>();
    }

    // 指定されたPositionがパスの端点なら端点を返す、そうでなければnull
    public GameObject GetEdgeNode(Vector3 position)
    {
        // The end node is checked first, so on a one-node path, or when the position matches both
        // ends, the last node is returned.
        if( ComCs.IsApproximately(position, pathNodes[pathNodes.Count -1 ] ))
        {
            return pathNodes[pathNodes.Count - 1];

        }
        else if( ComCs.IsApproximately( position, pathNodes[0]))
        {
            return pathNodes[0];
        }

        return null;
    }

    // 選択されている範囲の終点を取得する
    public int GetSegmentEndNodeIndex()
    {
        // Meaningful only when exactly two nodes are selected; otherwise the result is -1. When
        // both ends are selected, a closed path gives 0 (the wrap segment) and an open one gives
        // 1. Otherwise it is the index after the first selected node. With nodes 2 and 3 selected,
        // the result is 3.
        int segment = -1;

        if (GetSelectedNodes().Count == 2)
        {
            if (IsSelectedNode( GetBeginNode()) && IsSelectedNode( GetEndNode()))
            {
                if( closed)
                {
                    segment = 0;
                }
                else
                {
                    segment = 1;
                }
            }
            else
            {
                for (int i = 0; i < pathNodes.Count; i++)
                {
                    if (pathNodes[i].GetComponent<NodeCS>().IsSelected)
                    {
                        segment = i + 1;
                        break;
                    }
                }
            }
        }

        return segment;
    }

    // 指定Nodeの前ノードを取得
    public GameObject GetPrevNode(GameObject target)
    {
        GameObject node = null;

        // Assumes a non-empty path. The first node has no predecessor on an open path and wraps to
        // the last node on a closed one.
        GameObject beginNode = GetBeginNode();
        // 閉じているかどうか
        if (closed)
        {
            // 始点の場合
            if (beginNode.Equals(target))
            {
                // 最後尾を返す
                return GetEndNode();
            }

        }
        else
        {
            // 始点の場合
            if (beginNode.Equals(target))
            {
                // nullを返す
                return null;
            }

        }

        // 始点でない場合
        foreach (GameObject n in pathNodes)
        {
            // Remembers the last node seen before target, so the loop ends with target's
            // predecessor.
            if (n.Equals(target)) break;
            node = n;
        }

        return node;
    }

    // 指定Nodeの次ノードを取得
    public GameObject GetNextNode(GameObject target)
    {
        GameObject node = null;
        // The last node wraps to the first only on a closed path. A target that is not in the list
        // never sets the flag, so the result stays null.
        GameObject endNode = GetEndNode();

        if (closed)
        {
            if (endNode.Equals(target))
            {
                return GetBeginNode();
            }
        }
        else
        {
            if (endNode.Equals(target))
            {
                return null;
            }
        }


        bool targetPassed = false;

        foreach (GameObject n in pathNodes)
        {
            if (targetPassed)
            {
                node = n;
                break;
            }

            targetPassed = n.Equals(target);
        }

        return node;
    }

    public void SelectNode(GameObject node)
    {
        SetSelectNode(node, true);
    }

    public void UnSelectNode(GameObject node)
    {
        SetSelectNode( node, false);
    }

    public void SetSelectNode(GameObject node, bool select)
    {
        node.GetComponent<NodeCS>().SetSelect(select);
    }

    public void SetAllNodeSelect(bool select)
    {
        foreach ( GameObject node in Nodes)
        {
            SetSelectNode(node, select);
        }
    }

    public bool IsSelectedNode(GameObject node)
    {
        return node.GetComponent<NodeCS>().IsSelected;
    }

    // 選択されているノードの数を取得
    public int GetSelectedNodeCount()
    {
        int ret = 0;

        foreach (GameObject node in Nodes)
        {
            if (IsSelectedNode(node))
            {
                ret++;
            }
        }
        return ret;
    }

    // 選択ノード、かつBezierの場合はハンドルも取得
    public List<GameObject> GetSelectedAllNode()
    {
        List<GameObject> nodes = new List<GameObject>();

        foreach (GameObject node in Nodes)
        {
            if (IsSelectedNode(node))
            {
                nodes.Add(node);
            }
            // Handle nodes are gathered from the curve's handle path, and only its selected nodes
            // are added.
            if (IsBezierNode(node))
            {
                nodes.AddRange(GetHandle(node).GetSelectedNodes());
            }

        }

        return nodes;
    }

    ///////////////////////////////////////////////////
    public PathCS GetHandle(GameObject anchor)
    {
        PathCS handle = null;

        if (bezierList.ContainsKey(anchor))
        {
            // Only curve keys (back nodes) give a handle; any other node returns null.
            handle = bezierList[anchor].bezierCs.Handle;
        }

        return handle;
    }

    // パスの始点、終点は
    // backnodeキーへ変更
    public GameObject ChangeKey(GameObject srcNode)
    {
        GameObject changedKey = null;

        if (bezierList.ContainsKey(srcNode))
        {
            // With three nodes, the curve moves onto the middle node, and its control points are
            // reversed because the segment is then read from the other side. With four or more
            // nodes it moves to the next node without reversing. With fewer nodes, or when srcNode
            // has no curve, null is returned.
            if (pathNodes.Count == 3)
            {
                changedKey = pathNodes[1];
                PathCS bc = bezierList[srcNode];
                bc.bezierCs.Reverse();
                bc.bezierCs.ChangeNodeBack(changedKey);
                // Dictionary.Add throws if changedKey already holds a curve, so the target node
                // must not already be a curve key.
                bezierList.Add(changedKey, bc);
                bezierList.Remove(srcNode);
            }
            else if (pathNodes.Count >= 4)
            {
                changedKey = GetNextNode(srcNode);
                PathCS bc = bezierList[srcNode];
                bc.bezierCs.ChangeNodeBack(changedKey);
                bezierList.Add(changedKey, bc);
                bezierList.Remove(srcNode);
            }
        }

        return changedKey;
    }

    // パス上に配置の図形が選択されているか
    public bool IsSelected()
    {
        foreach (GameObject node in pathNodes)
        {

            if (node.GetComponent<NodeCS>().IsSelected)
            {
                return true;
            }
        }

        return false;
    }

    public void SetSelectAllNode(bool select)
    {
        foreach (GameObject node in Nodes)
        {
            SetSelectNode(node, select);
        }
    }

    public void AddArc(GameObject node, float r)
    {
        // Clearing first lets a new radius replace an existing arc instead of making
        // Dictionary.Add throw on the duplicate key.
        RemoveArc(node);
        ArcLineCs arc = new ArcLineCs(node, r);
        arcList.Add(node, arc);
    }

    public ArcLineCs GetArc( GameObject node)
    {
        ArcLineCs arc = null;
        if(arcList.ContainsKey(node))
        {
            arc = arcList[node];
        }
        return arc;
    }

    public bool RemoveArc(GameObject node)
    {
        bool ret = false;

        // Returns true only if an arc was actually removed; a null node or a node without an arc
        // gives false.
        if (node != null && arcList.ContainsKey(node))
        {
            Debug.Log("Arc削除:" + arcList.Count);
            arcList.Remove(node);
            ret = true;
        }
        return ret;
    }

    public bool IsArcNode(GameObject node)
    {
        return (arcList.ContainsKey(node));
    }

    /// <summary>
    /// True when node2 directly follows node1, with wrap-around only on a closed path.
    /// </summary>
    public bool IsAscNode( GameObject node1, GameObject node2)
    {
        return (GetNextNode(node1) == node2) ;
    }

    public void RemoveBezier( GameObject frontNode, GameObject backNode)
    {
        if (frontNode != null && backNode != null && bezierList.ContainsKey(backNode))
        {
            // The front node loses its B2 flag, then the handle spheres are destroyed, before the
            // entry is removed; the handle must be read while the key still exists.
            RemoveB2(frontNode);
            RemoveHandlePath( bezierList[backNode].bezierCs.Handle);
            bezierList.Remove(backNode);
        }
    }

    public void RemoveBezier(GameObject backNode)
    {
        if ( backNode != null && bezierList.ContainsKey(backNode))
        {
            // Same as the two-node overload, with the front node taken from the current order.
            GameObject frontNode = GetPrevNode(backNode);
            RemoveB2(frontNode);
            RemoveHandlePath(bezierList[backNode].bezierCs.Handle);
            bezierList.Remove(backNode);
        }
    }

    public List<GameObject> GetHandleNodes(GameObject anchor)
    { 
        List<GameObject> handleNodes = new List<GameObject>();

        // anchorのPrev側を接続しているBezierアンカーを取得
        GameObject prevNode = GetPrevNode(anchor);
        // For the segment prev→anchor, the key is anchor, and its handle's Nodes[1] (created at
        // the back position in AddBezier) sits beside anchor. For anchor→next, the key is next,
        // and Nodes[0] (created at the front position) sits beside anchor. The result has zero,
        // one or two handle nodes.
        if (prevNode != null)
        {
            GameObject prevAnchor = GetBezierBackNode(anchor, prevNode);
            if (prevAnchor != null)
            {
                PathCS anchorHandle = GetHandle(prevAnchor);
                if (prevAnchor == anchor)
                { 
                    handleNodes.Add(anchorHandle.Nodes[1]);
                }
                else
                {
                    handleNodes.Add(anchorHandle.Nodes[0]);
                }
            }
        }

        // anchorのNext側を接続しているBezierアンカーを取得
        GameObject nextNode = GetNextNode(anchor);
        if (nextNode != null)
        {
            GameObject nextAnchor = GetBezierBackNode(anchor, nextNode);
            if (nextAnchor != null)
            {
                PathCS anchorHandle = GetHandle(nextAnchor);
                if (nextAnchor == anchor)
                {
                    handleNodes.Add(anchorHandle.Nodes[1]);
                }
                else
                {
                    handleNodes.Add(anchorHandle.Nodes[0]);
                }
            }
        }

        return handleNodes;
    }

    public void SetSelectHandle(GameObject anchor, bool select)
    {
        List<GameObject> handleNodes = GetHandleNodes(anchor); 

        foreach( GameObject node in handleNodes)
        {
            NodeCS nodeCS = node.GetComponent<NodeCS>();
            nodeCS.SetSelect(select);
        }
    }

    public bool IsBezierNode(GameObject nodeBack)
    {
        return bezierList.ContainsKey(nodeBack);
    }

    // node1とnode2の間のセグメントがBezierかどうか
    public bool IsBezierSegment( GameObject node1, GameObject node2)
    {
        // A segment's curve is stored under its back node: node2 when node2 follows node1,
        // otherwise node1.
        if( IsAscNode(node1, node2))
        {
            return bezierList.ContainsKey(node2);
        }
        else
        {
            return bezierList.ContainsKey(node1);
        }
    }

    // nodeと隣接ノードの辺のうちnodeがアンカーのハンドル
    public GameObject GetBezierBackNode( GameObject node1, GameObject node2)
    {
        // Returns the curve key for the edge between the two nodes, or null when that edge is
        // straight; it uses the same back-node rule as IsBezierSegment.
        GameObject anchor = null;
        if( IsAscNode(node1, node2))
        {
            if (bezierList.ContainsKey(node2))
            {
                anchor = node2;
            }

        }
        else
        {
            if (bezierList.ContainsKey(node1))
            {
                anchor = node1;
            }
        }

        return anchor;
    }

    public GameObject GetAnchor(GameObject handle)
    {
        // Handle[0], H1,H2, Handle[1] の格納順が不定なので
        // [1]が引数と一致していなければ、不一致値を返す
        List<GameObject> nodes = bezierCs.GetAH1AH2();
        if (nodes[1] == handle)
        {
            return nodes[0];
        }
        else
        {
            return nodes[2];
        }

    }

    // anchorノード（backノード）を元に解除
    public void RemoveB2(GameObject node)
    {
        // Clears the B2 flag on the curve keyed by node; a null node or a node without a curve is
        // ignored.
        if( node != null && bezierList.ContainsKey(node))
        {
            bezierList[node].bezierCs.B2 = false;
        }
    }

    public PathCS AddBezier( GameObject nodeBack)
    {
        // 既にBezierならハンドル辞書を返す
        if( IsBezierNode( nodeBack))
        {
            // Calling it again on a node that already has a curve returns the existing handle, so
            // it never adds a duplicate key.
            return GetHandle(nodeBack);
        }

        // The front node is read from NodeCS.PrevNode, so the node must already be in a path.
        GameObject nodeFront = nodeBack.GetComponent<NodeCS>().PrevNode;

        // 前後のノードのarcを削除し、前方ノードのB2を解除する。
        // ※BezierのハンドルにArcを追加する時、アンカーに対するハンドル位置が対称にならないため。
        RemoveArc(nodeBack);
        RemoveArc(nodeFront);
        RemoveB2(nodeFront);

        // The handle is a separate two-node PathCS whose nodes start on the segment's two end
        // points: Nodes[0] at the front and Nodes[1] at the back. GetHandleNodes relies on that
        // order.
        PathCS handle = new PathCS(lineDrawer, strokeColor, ShperePrefab);
        handle.AddPathNode(nodeFront.transform.position);
        handle.AddPathNode(nodeBack.transform.position);

        handle.bezierCs = new BezierCs(nodeBack, handle);

        bezierList.Add(nodeBack, handle);

        return handle;
    }

    public bool IsB2Node( GameObject node)
    {
        bool ret = false;

        if (bezierList.ContainsKey(node))
        {
            ret = bezierList[node].bezierCs.B2;
        }

        return ret;
    }


    //////////////////////////////////////////////////////////
    public void Draw( bool pathSelectMode)
    {
        // Cleared before the handle check, so a handle path's drawPoints is always empty after
        // Draw.
        drawPoints.Clear();

        if (this.bezierCs != null)
        {
            // ハンドルにはセットしない
            return;
        }

        bool selected = IsSelectedForDraw();

        // パスが選択されている場合は、
        // パスの色を通常色で、セット、さらにその後に
        // セグメント選択色を上書としてセットする

        Color pathColor = Color.black;

        // 選択状態の場合はパスの色を該当色
        if (selected || isConcat)
        {   // プレビュー時はこちら
            // Any selected node or handle, or IsConcat, draws the whole path in the selected-path
            // colour; GetColor can still override single segments whose two ends are both
            // selected.
            pathColor = ComCs.colors[ComCs.COLORS.SelectedPath];
        }
        else
        {
            pathColor = this.strokeColor;
        }

        // ノードが2つ以上の時の処理
        if ( pathNodes.Count > 1)
        {
            // Arc enable flags are worked out again for the current positions before any segment
            // is drawn.
            InitArc();

            // 最初のノードの座標をセット
            Vector3 prevPosition = Vector3.zero;
            GameObject node1 = pathNodes[0];

            // 最初のノードはArcの時終点がstartPosition
            bool isArc = false;
            // When the first node has an active arc, that arc is drawn last by the closing
            // segment, so the outline starts at the arc's end point to meet it there.
            if (IsArcNode(node1) && arcList.ContainsKey(node1) && arcList[node1].enabledR)
            {
                isArc = true;
            }

            if (isArc)
            {
                ArcLineCs arcLine = arcList[node1];
                arcLine.GetArcSegment();
                prevPosition = arcLine.End;
            }
            else
            {
                prevPosition = ComCs.CloneVector(node1.transform.position);
            }

            // ポイント登録
            drawPoints.Add(prevPosition);

            // 2つめ以降のノードループ
            for (int i = 1; i < pathNodes.Count; i++)
            {
                // Each segment returns its last drawn point, which becomes the start of the next,
                // so arcs and curves join without gaps.
                prevPosition = ComCs.CloneVector( DrawSegment(prevPosition, pathNodes[i], selected, pathSelectMode, GetColor( pathNodes[i - 1], pathNodes[i], pathColor)));
            }

            // 閉じている時、終点から始点へのパスを追加
            if (2 < pathNodes.Count)
            {
                // The closing segment needs more than two nodes, which matches Commit and
                // RemoveNode never leaving a closed two-node path.
                if (closed)
                {
                    DrawSegment(prevPosition, node1, selected, pathSelectMode, GetColor(pathNodes[0], pathNodes[pathNodes.Count - 1], pathColor));
                }
            }
        }

    }


    // パスに選択ノードがある、パスか、Bezierアンカーかハンドルを含むか
    public bool IsSelectedForDraw()
    {
        // True if any node is selected or either handle node of any curve keyed on a path node is
        // selected.
        bool isSelected = false;
        foreach (GameObject node in pathNodes)
        {
            // ノードが選択されているか
            if (node.GetComponent<NodeCS>().IsSelected)
            {
                isSelected = true;
                break;
            }
            else
            {
                // Bezierアンカーのハンドルが選択されているか
                PathCS handle = GetHandle(node);
                if ( handle != null)
                {
                    if( handle.pathNodes[0].GetComponent<NodeCS>().IsSelected || handle.pathNodes[1].GetComponent<NodeCS>().IsSelected)
                    {
                        isSelected = true;
                        break;
                    }
                }

            }

        }

        return isSelected;
    }

    // 区間の両端が選択されているか
    private Color GetColor( GameObject node1, GameObject node2, Color defaultColor)
    {
        // Only a segment whose two ends are both selected gets the segment-selection colour; the
        // check does not depend on the order of the two nodes.
        if( node1.GetComponent<NodeCS>().IsSelected && node2.GetComponent<NodeCS>().IsSelected)
        {
            return ComCs.colors[ComCs.COLORS.SelectedSegment]; ;
        }
        return defaultColor;
    }

    // 指定のNodeから次のNodeのセグメントを描画する
    private Vector3 DrawSegment(Vector3 prevPosition, GameObject node, bool selected, bool pathSelectMode,  Color32 color)
    {
        // ノードに角Arcがセットされているかチェック
        // ARCセットされていたら角Rの円弧部分の線部生成
        bool isArc = false;
        ArcLineCs arc = null;
        if (arcList.ContainsKey(node))
        {
            arc = arcList[node];
            if (arc.enabledR)
            {
                isArc = true;
            }
            
        }
        // An active arc wins over a curve on the same node. A straight line runs to arc.Begin,
        // then short chords follow the arc angles. Index 0 is skipped because Begin is already
        // drawn. The arc's last point is returned, so the next segment leaves from the arc's end,
        // not from the corner.
        if (isArc)
        {
            // 開始弧始点,終点座標、半径seg分割する
            List<float> arcAngles = arc.GetArcSegment();
            Vector3 prevPosition2 = ComCs.CloneVector(prevPosition);
            
            // 開始弧始点座標設定
            Vector3 position2 = arc.Begin;
            addstlpoint(position2);
            lineDrawer.SetSegment(prevPosition2, position2, pathNormalLineWidth, color);
            prevPosition2 = ComCs.CloneVector(position2);


            // 開始弧の終点をセットする、最初にセットしているので、セットから始める
            for (int i = 1; i < arcAngles.Count; i++)
            {
                float angle = arcAngles[i];

                // 終点座標登録
                position2 = ComCs.CloneVector(ComCs.GetPosition(arc.Center, arc.radius, angle));
                // A selected corner node draws its arc in green instead of the segment colour.
                if (node.GetComponent<NodeCS>().IsSelected)
                {
                    addstlpoint(position2);
                    lineDrawer.SetSegment(prevPosition2, position2, pathNormalLineWidth, Color.green);
                }
                else
                {
                    addstlpoint(position2);
                    lineDrawer.SetSegment(prevPosition2, position2, pathNormalLineWidth, color);
                }
                prevPosition2 = ComCs.CloneVector(position2);
            }

            // ArcLINE
            // 両端のノードのどちらかが選択されている時は、円弧の両端の補助線をひく
            if (IsSelectedForDraw())
            {
                // Thin guide lines join the corner to both arc end points while any part of the
                // path is selected.
                lineDrawer.SetSegment(ComCs.CloneVector(node.transform.position), arc.Begin, pathGuideLineWidth, ComCs.colors[ComCs.COLORS.Suport]);
                lineDrawer.SetSegment(ComCs.CloneVector(node.transform.position), arc.End, pathGuideLineWidth, ComCs.colors[ComCs.COLORS.Suport]);
            }
            return prevPosition2; // end of last
        }
        else if (IsBezierNode(node))
        {
            // Bezier連続部のレンダリング
            foreach (Vector3 point in bezierList[node].bezierCs.GetBezierLines(0.75f))
            {
                addstlpoint(point);
                lineDrawer.SetSegment(prevPosition, point, pathNormalLineWidth, color);
                prevPosition = ComCs.CloneVector(point);
            }

            // ハンドルのレンダリング
            GameObject prevNode = GetPrevNode(node);
            // Guide lines are drawn only outside path-select mode: the chord between the segment's
            // nodes when anything is selected, and the two handle arms (front node to Nodes[0],
            // back node to Nodes[1]) only when this path counts as selected.
            if (IsSelectedForDraw() && !pathSelectMode)
            {
                lineDrawer.SetSegment(node, prevNode, pathGuideLineWidth, ComCs.colors[ComCs.COLORS.Suport]);
            }

            if (selected && !pathSelectMode)
            {
                PathCS handle = GetHandle( node);
                lineDrawer.SetSegment(prevNode, handle.Nodes[0], pathGuideLineWidth, ComCs.colors[ComCs.COLORS.Suport]);
                lineDrawer.SetSegment(node, handle.Nodes[1], pathGuideLineWidth, ComCs.colors[ComCs.COLORS.Suport]);
            }
            // end of last
            return ComCs.CloneVector(prevPosition);
        }
        else
        {
            // 直線の線データ生成
            // 終了座標を保管
            addstlpoint ( node.transform.position);
            lineDrawer.SetSegment(prevPosition, node.transform.position, pathNormalLineWidth, color);
            // The returned value becomes prevPosition for the next segment.
            return ComCs.CloneVector(node);
        }

    }

    // stlデータ計算用に描画点をリストに、
    // 描画結果をAddする
    private void addstlpoint(Vector3 arg)
    {
        // Points close enough for ComCs.IsApproximately to the last stored point are skipped. Draw
        // always stores a first point before any segment, so the list is never empty here.
        if( !ComCs.IsApproximately(drawPoints[drawPoints.Count - 1], arg))
        {
            drawPoints.Add(arg);
        }

    }


    // 書く角の円弧の有効/ 無効を設定
    private void InitArc()
    {

        // An arc is kept active only if the space it takes along each edge fits in what is left of
        // that edge after the neighbour's arc. For example, with 10 to the previous node, whose
        // arc ends 3 from it, 7 is left; with 8 on the next side, an arc taking 5 fits both and
        // stays active.
        foreach (GameObject node in pathNodes)
        {
            if (arcList.ContainsKey(node))
            {
                ArcLineCs arc = arcList[node];

                bool arcFlag = false;
                arc.SetArcBeginEnd();
                if (arc.enabledR)
                {
                    GameObject prevNode = GetPrevNode(node);
                    GameObject nextNode = GetNextNode(node);

                    // node間距離
                    float prevDistance = ComCs.GetDistance(node, prevNode);
                    float nextDistance = ComCs.GetDistance(node, nextNode);

                    // 隣接ノードがすでに半径セット済みのアークノードだったら
                    // 他アークの始点終点から、距離を減算する

                    // 真横からみた時のアークの開始終了座標間の距離
                    if (arcList.ContainsKey(prevNode))
                    {
                        ArcLineCs arcL = arcList[prevNode];
                        arcL.SetArcBeginEnd();
                        prevDistance = prevDistance - Vector3.Distance(prevNode.transform.position, arcL.End);
                    }
                    if (arcList.ContainsKey(nextNode))
                    {
                        ArcLineCs arcL = arcList[nextNode];
                        arcL.SetArcBeginEnd();
                        nextDistance = nextDistance - Vector3.Distance(nextNode.transform.position, arcL.Begin);
                    }



                    // The space the arc needs is taken as the distance from the corner to arc.End.
                    // The three values are compared after ComCs.GetRoundR.
                    float arcWide = ComCs.GetRoundR(Vector3.Distance(node.transform.position, arc.End));
                    float prevWide = ComCs.GetRoundR(prevDistance);
                    float nextWide = ComCs.GetRoundR(nextDistance);

                    // 両辺長に内包されているか、線分の1及び2の小数第1位以下を切捨てたものを
                    // 比較する。
                    if (arcWide <= prevWide && arcWide <= nextWide)
                    {
                        arcFlag = true;
                    }
                    else
                    {
                        arcFlag = false;
                    }

                    arc.enabledR = arcFlag;

                    // When an arc does not fit, the arcs on both neighbours are switched off too,
                    // because they share the same short edges.
                    if ( !arcFlag)
                    {
                        if (arcList.ContainsKey(prevNode))
                        {
                            arcList[prevNode].enabledR = false;
                        }
                        if (arcList.ContainsKey(nextNode))
                        {
                            arcList[nextNode].enabledR = false;
                        }
                    }
                }
            }
        }
    }

    // nodeの前後の線分をカーブから直線に変更する
    public void SetStraightConer(GameObject node)
    {
        // A B2 corner joins two curves, so both are removed: the one ending at node (keyed on
        // node) and the one leaving it (keyed on the next node). Any arc on the node goes in every
        // case.
        if (IsB2Node(node))
        {
            RemoveBezier(GetPrevNode(node), node);
            RemoveBezier(node, GetNextNode(node));
        }

        RemoveArc(node);
    }

    // 連結しているnodeの間のセグメントを直線にする
    public void SetStraightSegments(List<GameObject> nodes)
    {
        // Straightens each consecutive pair; the closing pair from last back to first is added
        // only when the path is closed and the list covers every node.
        for ( int i = 1; i < nodes.Count; i++)
        {
            SetStraightSegment(nodes[i-1], nodes[i]);
        }

        if( this.Closed && nodes.Count == this.Nodes.Count)
        {
            SetStraightSegment(nodes[nodes.Count - 1], nodes[0]);

        }
    }

    // nodeとnodeの間のセグメントを直線にする
    public void SetStraightSegment(GameObject frontNode, GameObject backNode)
    {
        // arcを解除する
        RemoveArc(frontNode);
        RemoveArc(backNode);
        // Arcs at both ends are removed as well, and any curve keyed on backNode.
        RemoveBezier(frontNode, backNode);
    }

    // すべてのB2ノードについて、G2状態かチェックする
    public void CheckAllB2()
    {
        // A B2 flag survives only while the node has curves on both sides; if either neighbouring
        // segment is straight, the flag is cleared.
        foreach ( GameObject node in pathNodes)
        {
            // bezier先端ノードで、B2セット済みのノード
            if( IsBezierNode( node) && bezierList[node].bezierCs.B2)
            {
                GameObject prevNode = GetPrevNode(node);
                GameObject nextNode = GetNextNode(node);

                // 手前側でも後ろ側でもBezierでなかったら解除
                if( !IsBezierSegment( prevNode, node) || !IsBezierSegment( node, nextNode))
                {
                    bezierList[node].bezierCs.B2 = false;
                }
            }
        }
    }

    // targetIndexのノードから選択状態ノードを、前方または後方へ向かって繋がっている状態のノードのリストを取得
    private List<GameObject> GetSelectedSegments(int targetIndex, bool prev)
    {
        List<GameObject> rtn = new List<GameObject>();

        int step;
        int endIndex;
        int startIndex;

        // Walking backwards starts one past the end and stops at -1; forwards starts at -1 and
        // stops at Count. When a wrap restarts from startIndex, the first index checked is Count-1
        // or 0.
        if (prev)
        {
            step = -1;
            endIndex = -1;
            startIndex = Nodes.Count;
        }
        else
        {
            step = 1;
            endIndex = Nodes.Count;
            startIndex = -1;
        }

        // Collects selected nodes after targetIndex in the walk direction and stops at the first
        // unselected one. At the end of a closed path, it carries on from the other end.
        int i = targetIndex + step;
        for (; i != endIndex; i += step)
        {
            if (IsSelectedNode(Nodes[i]))
            {
                rtn.Add(Nodes[i]);
            }
            else
            {
                break;
            }
        }
        // ループして、末尾まで選択状態のノードが続いていた場合は閉じているか判定して再帰
        if (closed && i == endIndex)
        {
            // Closed, 5 nodes, nodes 3, 4 and 0 selected, walking forward from 3: index 4 is
            // added, the walk reaches Count, then it restarts and adds 0, and stops at 1. The
            // result is [4,0]. The restart ends only because some node is unselected, which the
            // public overload guarantees.
            rtn.AddRange(GetSelectedSegments(startIndex, prev));
        }

        return rtn;
    }

    // Node（選択されているか）から連続するセグメント（選択状態のノードが連続している範囲）を返す
    public List<GameObject> GetSelectedSegments(GameObject node)
    {
        List<GameObject> rtn = new List<GameObject>();

        // An unselected node gives an empty list. When every node is selected, the whole list is
        // returned, which also avoids wrapping forever.
        if (IsSelectedNode(node))
        {
            // 指定ノードが選択されていて、
            // 選択ノードの数と、パスのノードの数が同じ場合は全部
            if (GetSelectedNodeCount() == Nodes.Count)
            {
                rtn.AddRange(Nodes);
            }
            else
            {
                // それ以外は
                // 指定ノードが選択されていて、選択ノードの延長が
                // パスのノード全部か、途中か、判定する
                int targetIndex = Nodes.IndexOf(node);
                // 前方
                foreach (GameObject pn in GetSelectedSegments(targetIndex, true))
                {
                    // Backward results are put in front one at a time, so the run comes back in
                    // path order. In the example above, starting from 3 gives [3,4,0].
                    rtn.Insert( 0, pn);
                }

                // 指定ノード
                rtn.Add(node);

                // 後方
                rtn.AddRange( GetSelectedSegments(targetIndex, false));
            }

        }

        return rtn;
    }

    // セグメントの内、選択状態のノードの集合を返す
    public List<List<GameObject>> GetSelectedGroup()
    {
        // 全てのノードの選択状態をチェック
        //　セグメント単位でまとめて返す   
        List<List<GameObject>> rtnNodes = new List<List<GameObject>>();

        List<GameObject> SelectedNodes = GetSelectedNodes();

        // When every node is selected, the one group is the live Nodes list itself, not a copy.
        if ( SelectedNodes.Count == Nodes.Count)
        {
            // 全選択の場合はセグメント1つ
            rtnNodes.Add(Nodes);
        }
        else if( 0 < SelectedNodes.Count)
        { 
            // The group of the first selected node is taken out first, because on a closed path it
            // can wrap over both ends. With nodes 0, 1 and 4 of five selected, it is [4,0,1],
            // which uses up every selected node.
            rtnNodes.Add(GetSelectedSegments(SelectedNodes[0]));

            // 設定済ノードを削除
            foreach(GameObject node in rtnNodes[0])
            {
                SelectedNodes.Remove(node);
            }
            
            // 連続しなかったら、以下改めて調査
            for (int i = 0; i < SelectedNodes.Count;)
            {
                // The remaining selected nodes are in path order and each group is contiguous, so
                // stepping by the size of the group just found lands on the first node of the next
                // group.
                rtnNodes.Add(GetSelectedSegments(SelectedNodes[i]));
                i += rtnNodes[rtnNodes.Count - 1].Count;
            }
        }

        return rtnNodes;
    }

    // セグメントの内でひとつだけを返す
    public List<GameObject> GetOnlyOneSelectedGroup()
    {
        // Returns the run containing the first selected node in path order, or an empty list when
        // nothing is selected.
        foreach(GameObject node in pathNodes)
        {
            if (node.GetComponent<NodeCS>().IsSelected)
            {
                return GetSelectedSegments(node);
            }
        }
        return new List<GameObject>();
    }


    // 編集中確定時の共通処理
    // パス確定
    // ノード全選択解除
    public void SetEditingPathCommit( bool closed)
    {
        int nodeCnt = Nodes.Count;
        // A two-node path is always committed open. Three or more use the requested state. With
        // zero or one node, Commit is skipped and only selection is cleared.
        if (nodeCnt == 2)
        {
            Commit(false);
        }
        else if (nodeCnt > 2)
        {
            Commit(closed);
        }

        // 全ノード選択解除
        SetAllNodeSelect(false);
    }

}
