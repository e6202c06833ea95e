/*
 * Handles the editor's controller logic for a board of paths built from node GameObjects: mode
 * switches, segment deletion and joining, duplicate cleanup, history snapshots and which buttons
 * are shown. Most editing actions end in saveHistory, which strips coincident nodes and disabled
 * arcs, snapshots the layer and then calls SetButtonEnabled to rebuild button visibility from the
 * current selection and mode. Erase, dent and arc settings pass through EditRate, are echoed into
 * text fields and redraw their previews; erase and dent values are also written to PlayerPrefs.
 * Button state lives in ButtonList, and SetEnabled shows or hides a button's whole GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System;
using System.Runtime.CompilerServices;

public partial class MainCs : MonoBehaviour
{
    /// <summary>
    /// Runs the requested erase length through EditRate with 0 and maxEraseDent as bounds. It then
    /// formats the result to one decimal, stores and shows that text, and redraws the two erase
    /// markers at the end.
    /// </summary>
    private void SetEraseValue(decimal arg)
    {
        eraseLength = EditRate(arg, 0.0m, maxEraseDent);
        string tmp = eraseLength.ToString("0.0");
        // The formatted string is stored rather than the decimal, so a reload restores exactly the
        // displayed value. Save writes the preference out immediately.
        PlayerPrefs.SetString(PpfKey_EraseLength, tmp);
        PlayerPrefs.Save();
        textErase.text = tmp;
        // Up buttons hide once the length reaches maxEraseDent, and down buttons hide at zero. For
        // example, if maxEraseDent were 5.0, a length of 5.0 hides both up buttons and leaves both
        // down buttons visible.
        SetEnabled(TagErase1U, eraseLength < maxEraseDent);
        SetEnabled(TagErase2U, eraseLength < maxEraseDent);
        SetEnabled(TagErase1D, 0.0m < eraseLength);
        SetEnabled(TagErase2D, 0.0m < eraseLength);

        DrawEraseLine();
    }

    /// <summary>
    /// Length and depth are handled the same way, with three decimals each. Both keys are set, but
    /// only one Save follows, after the depth, so the two values are flushed together.
    /// </summary>
    private void SetDentValue(decimal length, decimal depth)
    {
        dentLength = EditRate(length, 0.0m, maxEraseDent);
        string tmp = dentLength.ToString("0.000");
        PlayerPrefs.SetString(PpfKey_DentLength, tmp);
        textDentLength.text = tmp;
        SetEnabled(TagDentLength1U, dentLength < maxEraseDent + 1.0m);
        SetEnabled(TagDentLength2U, dentLength < maxEraseDent + 1.0m);
        SetEnabled(TagDentLength3U, dentLength < maxEraseDent + 1.0m);
        SetEnabled(TagDentLength1D, 0.0m < dentLength);
        SetEnabled(TagDentLength2D, 0.0m < dentLength);
        SetEnabled(TagDentLength3D, 0.0m < dentLength);

        dentDepth = EditRate(depth, 0.0m, maxEraseDent);
        tmp = dentDepth.ToString("0.000");
        PlayerPrefs.SetString(PpfKey_DentDepth, tmp);
        PlayerPrefs.Save();
        textDentDepth.text = tmp;
        SetEnabled(TagDentDepth1U, dentDepth < maxEraseDent + 1.0m);
        SetEnabled(TagDentDepth2U, dentDepth < maxEraseDent + 1.0m);
        SetEnabled(TagDentDepth3U, dentDepth < maxEraseDent + 1.0m);
        SetEnabled(TagDentDepth1D, 0.0m < dentDepth);
        SetEnabled(TagDentDepth2D, 0.0m < dentDepth);
        SetEnabled(TagDentDepth3D, 0.0m < dentDepth);

        // DrawDent redraws the dent preview with the new length and depth.
        DrawDent();
    }

    /// <summary>
    /// Resets to an empty board. It clears downLoadMemo, closes dialogs and reinitialises the layer
    /// and camera, then records the empty board in history before entering node-add mode.
    /// </summary>
    private void NewBoard()
    {
        downLoadMemo = "";
        HideAllDialog();
        layer.InitBoard();
        InitCameraPosition();
        saveHistory();

        ChangeMode(EDIT_MODE.NODE_ADD_MODE);
    }

    private void MoveCameraKey(Vector3 clickedDirKey)
    {
        // The pan step comes from the zList entry for the current zoom index, so the same key
        // moves a different distance at each zoom level.
        float len = zList[zIndex][1];

        // The key direction is negated: a key vector of (1,0,0) with a step of 2 moves the camera
        // by -2 on x.
        MoveCamera(main_camera.transform.position.x + -clickedDirKey.x * len,
            main_camera.transform.position.y + -clickedDirKey.y * len);
        // A non-zero z component on the key vector means a zoom request on top of the pan.
        if (clickedDirKey.z != 0)
        {
            ZoomCamera(clickedDirKey.z);
        }
    }

    private void ChangeDefaultMode()
    {
        ChangeMode(defaultMode);
    }
    /// <summary>
    /// Does nothing to the mode when it is unchanged, but Redraw still runs in every case.
    /// </summary>
    private void ChangeMode(EDIT_MODE nextMode)
    {
        if (editMode != nextMode)
        {
            // Leaving node-add mode hides redo and discards a selected path that has only one
            // node, because that node cannot form a segment.
            if (editMode.Equals(EDIT_MODE.NODE_ADD_MODE))
            {
                SetEnabled(TagRedo, false);
                RemoveEditingOnlyOneNodePath();
            }
            //新規
            editMode = nextMode;
            // The free-selection node list and its drawn line are cleared so that a lasso from the
            // previous mode is not carried over.
            freeSelectNodeList.Clear();
            freeLines.points3.Clear();
            freeLines.Draw3D();
            if (editMode == EDIT_MODE.NODE_ADD_MODE)
            {
                //現在, 編集中のパスの選択を解除する.
                GameObject editNode = layer.GetOnlyOneSelectedNode();
                // With no single selected node, everything is deselected. With exactly one, for
                // example right after a straight commit, that node is unselected only when its
                // path IsHandle.
                if (editNode == null)
                {
                    layer.UnSelectAllNode();
                }
                else//striughtCommit直後.
                {
                    PathCS path = editNode.GetComponent<NodeCS>().Path;
                    if (path.IsHandle)
                    {
                        path.UnSelectNode(editNode);
                    }
                }
            }
            else if (editMode == EDIT_MODE.SEGMENT_DRAW_MODE || editMode == EDIT_MODE.SQUARE_MODE
                || editMode == EDIT_MODE.PATH_SELECT_MODE)
            {
                // Segment-draw, square and path-select modes always start with nothing selected.
                layer.UnSelectAllNode();
            }

            // The radio button for the new mode is looked up through modeText so the UI matches
            // editMode.
            ClickRadioButton(modeText[editMode]);
        }
        Redraw();
    }

    /// <summary>
    /// セグメントを削除する.
    /// </summary>
    private GameObject[] DeleteSegment(GameObject segmentNode_0, GameObject segmentNode_1)
    {
        GameObject beginNode = null;
        GameObject endNode = null;

        PathCS path = segmentNode_0.GetComponent<NodeCS>().Path;

        path.RemoveBezier(segmentNode_0, segmentNode_1);
        path.RemoveArc(segmentNode_0);
        path.RemoveArc(segmentNode_1);

        if (path.Closed)
        {
            // The segment is the wrap-around one only when one node is the begin node and the
            // other is the end node.
            bool beginEndSegment = false;
            if (path.GetBeginNode() == segmentNode_0 || path.GetBeginNode() == segmentNode_1)
            {
                if (path.GetEndNode() == segmentNode_0 || path.GetEndNode() == segmentNode_1)
                {
                    beginEndSegment = true;
                }
            }
            if (beginEndSegment)
            {
                // For the wrap-around segment, committing the path as open is enough: the existing
                // begin and end become the new ends.
                path.Commit(false);
                beginNode = path.GetBeginNode();
                endNode = path.GetEndNode();
            }
            else
            {
                // For any other segment of a closed path, layer.RemoveClonePath(segmentNode_1)
                // yields the path whose begin and end nodes are returned.
                PathCS p = layer.RemoveClonePath(segmentNode_1);
                beginNode = p.GetBeginNode();
                endNode = p.GetEndNode();
            }
        }
        else
        {
            //t, 連続する=>退避,  td, 追加する=>退避
            string data = layer.GetSerializeDataPath("0", path, segmentNode_1);

            //td, 追加する=>アクセス
            bool inTail = false;
            // The tail starting at segmentNode_1 was serialised just above, before any removal.
            // This loop collects that tail in order; for nodes A,B,C,D with segment B–C it
            // collects C and D.
            List<GameObject> nodes = new List<GameObject>();
            foreach (GameObject node in path.Nodes)
            {
                if (node == segmentNode_1)
                {
                    inTail = true;
                }
                if (inTail)
                {
                    nodes.Add(node);
                }
            }
            // The tail is removed from the original path, which leaves A,B in the example.
            layer.RemoveNodes(path, nodes);

            //t, 連続する=>アクセス
            beginNode = path.GetEndNode();
            // The serialised tail is rebuilt as a new path. The original path's last node (B) and
            // the new path's first node (the copy of C) are the pair returned.
            endNode = layer.AddNodeFromText(data).GetBeginNode();
        }
        Redraw();
        // The order is decided by reference: a rebuilt path's begin is the copy of segmentNode_1,
        // which may lie on segmentNode_0 (an erase of length 0).
        if (segmentNode_0 == beginNode)
        {
            return new GameObject[] { beginNode, endNode };
        }
        else
        {
            return new GameObject[] { endNode, beginNode };
        }
    }

    /// <summary>
    /// セグメントを削除する.
    /// </summary>
    private GameObject[] DeleteSegment(List<GameObject> segmentNode)
    {
        // Only the first two entries of the list are used, so it must hold at least two nodes.
        return DeleteSegment(segmentNode[0], segmentNode[1]);
    }

    /// <summary>
    /// 引数の終端ノードと始端ノードを連結する.
    /// </summary>
    private GameObject ConcatPath(GameObject node_1, GameObject node_2)
    {
        PathCS path1 = node_1.GetComponent<NodeCS>().Path;
        PathCS path2 = node_2.GetComponent<NodeCS>().Path;
        if (path1.GetEndNode() != node_1)
        {
            path1.ReverseNodeList();
        }
        if (path2.GetEndNode() == node_2)
        {
            path2.ReverseNodeList();
        }
        // path2 is serialised before it is removed, because its nodes are destroyed or detached by
        // RemovePath.
        string pointsStr = "PC@1|" + layer.GetSerializeDataPath("0", path2);
        layer.RemovePath(path2);
        // node_1 is selected before the text is added to path1, so it is the selected end when
        // AddNodeFromText runs.
        path1.SetSelectNode(node_1, true);
        layer.AddNodeFromText(pointsStr, Vector3.zero, path1);

        // Because path2's original nodes are gone, the caller receives node_1's new next node in
        // place of node_2.
        return node_1.GetComponent<NodeCS>().NextNode;
    }
    /// <summary>
    /// Each key press moves the selection once and becomes its own history entry.
    /// </summary>
    private void MoveNodeKey(Vector3 clickedMoveKey)
    {
        SetMoveRateValue(keyMoveRate);

        Vector3 moveVec = GetMoveVector(clickedMoveKey, (float)keyMoveRate);
        MovePosition(moveVec, true);
        saveHistory();
    }

    /// <summary>
    /// Scales the key direction by keyMoveRate on x and y and zeroes z. For example, (0,-1,0) with
    /// a rate of 0.5 gives (0,-0.5,0).
    /// </summary>
    private Vector3 GetMoveVector(Vector3 clickedMoveKey, float moveLength)
    {
        return new Vector3(clickedMoveKey.x * (float)keyMoveRate, clickedMoveKey.y * (float)keyMoveRate, 0);
    }


    /// <summary>
    /// Before a closed path is committed as open, a Bezier on the wrap-around segment between the
    /// first and last node is removed, since that segment no longer exists afterwards.
    /// </summary>
    private void Commit(PathCS path, bool closed)
    {
        if ((!closed) && (path.Closed))
        {
            GameObject beginNode = path.Nodes[0];
            if (path.IsBezierNode(beginNode))
            {
                Debug.Log("先頭ノードのベジェ曲線は削除");
                path.RemoveBezier(beginNode, path.Nodes[path.Nodes.Count - 1]);
            }
        }
        path.SetEditingPathCommit(closed);
        // Outside node-add mode, both ends are left selected after the commit.
        if (!editMode.Equals(EDIT_MODE.NODE_ADD_MODE))
        {
            path.SetSelectNode(path.GetBeginNode(), true);
            path.SetSelectNode(path.GetEndNode(), true);
        }
    }

    private void RemoveEditingOnlyOneNodePath()
    {
        // Acts only when exactly one path is selected and it holds a single node.
        List<PathCS> paths = layer.GetSelectedPath();
        if (paths.Count.Equals(1))
        {
            if (paths[0].Nodes.Count.Equals(1))
            {
                layer.RemovePath(paths[0]);
            }
        }
    }
    /// <summary>
    /// Each selected group of a path is straightened: a lone node straightens its corner, and a run
    /// of nodes straightens its segments. CheckAllB2 then runs once per path after all of its
    /// groups are done.
    /// </summary>
    private void SetStraight()
    {
        foreach (KeyValuePair<PathCS, List<List<GameObject>>> pair in layer.GetSelctedNodeGroup())
        {
            PathCS path = pair.Key;
            foreach (List<GameObject> nodes in pair.Value)
            {
                if (nodes.Count == 1)
                {
                    path.SetStraightConer(nodes[0]);
                }
                else
                {
                    path.SetStraightSegments(nodes);
                }
            }
            path.CheckAllB2();
        }
    }

    /// <summary>
    /// Only acts when exactly two edit nodes exist. The markers are placed with ComCs.GetPosition
    /// around dentCenter at dentRadius, offset by minus and plus half of eraseLength; a length of
    /// 2.0 gives offsets of -1 and +1.
    /// </summary>
    private void DrawEraseLine()
    {
        if (editNodes.Count == 2)
        {
            float r = (float)eraseLength / 2;
            if (editingPathClosed)
            {
                // For a closed path the sign flips, which swaps the side each marker goes to.
                r *= -1;
            }
            editNodes[0].transform.position = ComCs.GetPosition(dentCenter, -r, dentRadius);
            editNodes[1].transform.position = ComCs.GetPosition(dentCenter, r, dentRadius);
            Redraw();
        }
    }

    /// <summary>
    /// When both nodes are on the same path, that path is closed. Otherwise ConcatPath merges the
    /// two paths, and its returned node replaces segment[1], whose path was removed. The pair is
    /// returned as the new segment.
    /// </summary>
    private List<GameObject> AddSegment(List<GameObject> segment)
    {
        GameObject nextSegBegin = null;

        PathCS path1 = segment[0].GetComponent<NodeCS>().Path;
        if (path1 == segment[1].GetComponent<NodeCS>().Path)
        {
            Commit(path1, true);
            nextSegBegin = segment[1];
        }
        else
        {
            nextSegBegin = ConcatPath(segment[0], segment[1]);
        }
        List<GameObject> nextList = new List<GameObject>();
        nextList.Add(segment[0]);
        nextList.Add(nextSegBegin);
        return nextList;
    }

    private List<GameObject> AddSegment(GameObject node_1, GameObject node_2)
    {
        List<GameObject> nextList = new List<GameObject>();
        nextList.Add(node_1);
        nextList.Add(node_2);

        return AddSegment(nextList);
    }

    /// <summary>
    /// Shows or hides the button's GameObject rather than changing interactable. Keys not found in
    /// ButtonList are ignored.
    /// </summary>
    private void SetEnabled(string key, bool arg)
    {
        if (ButtonList.ContainsKey(key))
        {
            ButtonList[key].gameObject.SetActive(arg);
        }

    }

    /// <summary>
    /// Returns true only for a closed path whose begin and end nodes are both selected.
    /// </summary>
    private bool IsClosePathBeginEndSelected(PathCS path)
    {
        bool result = false;
        if (path.Closed)
        {
            NodeCS beginNode = path.GetBeginNode().GetComponent<NodeCS>();
            NodeCS endNode = path.GetEndNode().GetComponent<NodeCS>();
            if (beginNode.IsSelected && endNode.IsSelected)
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Recomputes every button's visibility from the selection, the edit mode and the node limit.
    /// Some tags are set more than once, and the last call wins, so order matters in this method.
    /// It can also switch modes.
    /// </summary>
    private void SetButtonEnabled()
    {

        Dictionary<PathCS, List<List<GameObject>>> allSelectList = layer.GetSelctedNodeGroup();
        PathCS selectedPath = null;
        List<List<GameObject>> selectedPathNodes = new List<List<GameObject>>();
        // Only the first path's groups are taken, in the dictionary's enumeration order. When a
        // single path is selected, that is the whole selection.
        foreach (KeyValuePair<PathCS, List<List<GameObject>>> pair in allSelectList)
        {
            selectedPath = pair.Key;
            selectedPathNodes.AddRange(pair.Value);
            break;
        }
        List<GameObject> selectedNodeList = layer.GetAllSelectedNodes();
        int selectedCount = selectedNodeList.Count;
        int addableNodeCount = NodeLimit - layer.NodeCount;
        //編集系///////////////////////////////////////////////////////////////////
        //ノード数オーバーボタン無効
        bool nodeAddable = true;
        // New nodes are blocked when no room is left, or when only one slot remains and the
        // selection is not exactly one node. For example, addable 1 with 0 selected gives false,
        // and addable 1 with 1 selected gives true.
        if (addableNodeCount < 1 || (addableNodeCount.Equals(1) && !selectedCount.Equals(1)))
        {
            nodeAddable = false;
        }

        bool handleMode = false;
        // Handle mode means node-add mode with one node selected on a path of several nodes.
        // selectedPath is non-null here because a node is selected.
        if (editMode.Equals(EDIT_MODE.NODE_ADD_MODE)
            && selectedCount == 1 && 1 < selectedPath.Nodes.Count)
        {
            handleMode = true;
        }
        //色ダイアログ
        if (allSelectList.Count == 0)
        {
            // With no selection, the colour buttons stay visible only for the colour currently
            // selected.
            SetEnabled(TagColorDialog, false);
            SetEnabled(TagColorChange1, colorSelectedButton.Equals(TagColorChange1));
            SetEnabled(TagColorChange2, colorSelectedButton.Equals(TagColorChange2));
        }
        else
        {
            SetEnabled(TagColorDialog, !editMode.Equals(EDIT_MODE.NODE_ADD_MODE));
            SetEnabled(TagColorChange1, false);
            SetEnabled(TagColorChange2, false);
        }

        //////////////////////////////////////////////////////////////////////すべてのモード
        bool pathExist = 0 < layer.ListPath.Count;
        // With no paths, the selection modes have nothing to act on, so they fall back to node-add
        // mode.
        if (!pathExist)
        {
            if (editMode.Equals(EDIT_MODE.RECT_SELECT_MODE)
               || editMode.Equals(EDIT_MODE.FREE_SELECT_MODE)
               || editMode.Equals(EDIT_MODE.PATH_SELECT_MODE))
            {
                ChangeMode(EDIT_MODE.NODE_ADD_MODE);
            }
        }

        //addableNodeCountが0, もしくはaddableNodeCountが1かつ非選択
        if (editMode.Equals(EDIT_MODE.NODE_ADD_MODE) && !nodeAddable)
        {
            // Node-add mode is left when the node limit rules above forbid adding.
            ChangeDefaultMode();
        }
        SetEnabled(TagDialogFile, !handleMode);
        SetEnabled(TagSquare, !handleMode);
        SetEnabled(TagSegmentDraw, !handleMode);
        SetEnabled(TagSelectRect, !handleMode && pathExist);
        SetEnabled(TagSelectPath, !handleMode && pathExist);

        SetEnabled(TagMarqueeZoom, !handleMode);
        SetEnabled(TagInsert, !handleMode);
        if (handleMode)
        {
            SetEnabled(TagUndo, false);
            SetEnabled(TagRedo, false);

        }

        //close open
        List<PathCS> selectedPaths = layer.GetSelectedPath();
        bool closeEnabled = false;
        if (selectedPaths.Count == 1 && !editMode.Equals(EDIT_MODE.SQUARE_MODE))
        {
            // Opening a path needs at least 2 nodes, an open path and node-add mode. Closing needs
            // more than 2 nodes on an open path.
            SetEnabled(TagOpenPath, 1 < selectedPaths[0].Nodes.Count
                && !selectedPaths[0].Closed
                && editMode.Equals(EDIT_MODE.NODE_ADD_MODE)
            );
            if (2 < selectedPaths[0].Nodes.Count && !selectedPaths[0].Closed)
            {
                closeEnabled = true;
            }
        }
        else
        {
            SetEnabled(TagOpenPath, false);
        }
        SetEnabled(TagClosePath, closeEnabled);


        //矩形, フリー, Pathセレクトモードの場合
        bool cornerSelected = false;
        bool curveSelected = false;
        List<GameObject> intersectionSegment = new List<GameObject>();
        if (editMode.Equals(EDIT_MODE.RECT_SELECT_MODE)
            || editMode.Equals(EDIT_MODE.FREE_SELECT_MODE)
            || editMode.Equals(EDIT_MODE.PATH_SELECT_MODE))
        {
            foreach (KeyValuePair<PathCS, List<List<GameObject>>> pair in allSelectList)
            {
                PathCS path = pair.Key;
                foreach (List<GameObject> segment in pair.Value)
                {
                    // Scanning stops adding to the flags once both a corner and a curve have been
                    // found, but two-node segments keep being collected.
                    if (!curveSelected || !cornerSelected)
                    {
                        if (segment.Count == 1)
                        {
                            // For a single node, a corner counts as curved when it is a B2 node or
                            // an arc node.
                            if (path.IsCorner(segment[0]))
                            {
                                cornerSelected = true;
                                if (path.IsB2Node(segment[0]))
                                {
                                    curveSelected = true;
                                }

                                if (path.IsArcNode(segment[0]))
                                {
                                    curveSelected = true;
                                }
                            }
                        }
                        else//2
                        {
                            foreach (GameObject node in segment)
                            {
                                if (path.IsCorner(node))
                                {
                                    cornerSelected = true;
                                }

                                if (path.IsArcNode(node))
                                {
                                    curveSelected = true;
                                    break;
                                }
                                if (path.IsBezierNode(node))
                                {
                                    curveSelected = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Nodes of two-node groups are gathered so that exactly two segments, four
                    // nodes in all, can be tested for an intersection.
                    if (segment.Count == 2)
                    {
                        foreach (GameObject node in segment)
                        {
                            intersectionSegment.Add(node);
                        }
                    }
                }

                // Leaves the path loop only once both flags are set and more than four segment
                // nodes have been gathered.
                if (cornerSelected && curveSelected && 4 < intersectionSegment.Count)
                {
                    break;
                }
            }
        }

        bool interection = false;
        if (intersectionSegment.Count == 4)
        {
            //交点が存在するの?を検査する処理
            interection = ComCs.IsInteresection(intersectionSegment[0], intersectionSegment[1]
                , intersectionSegment[2], intersectionSegment[3]);
        }

        SetEnabled(TagAddIntersectionNode, interection);

        SetEnabled(TagStraightCommit, curveSelected);

        SetEnabled(TagDialogArc, cornerSelected);
        bool bezierModeEnabled = false;
        bool bezier2ModeEnabled = false;
        int count = 0;
        // Bezier options require a single group that covers the whole selection and no handle
        // mode. B2 also requires every node in that group to be a corner, counted from the start
        // of the group.
        if (selectedPath != null && !handleMode && selectedPathNodes[0].Count == selectedCount)
        {
            if (!curveSelected)
            {
                bezierModeEnabled = true;
            }
            foreach (GameObject node in selectedPathNodes[0])
            {
                if (!selectedPath.IsCorner(node))
                {
                    break;
                }
                count++;
            }
            if (count == selectedCount)
            {
                bezier2ModeEnabled = true;
            }
        }
        SetEnabled(TagBezier2Commit, bezier2ModeEnabled && Unlock);
        SetEnabled(TagBezierCommit, bezierModeEnabled);

        // The NNN button is shown only for a single selected corner.
        SetEnabled(TagNNN, selectedCount == 1 & cornerSelected);

        //segment===============================================================
        bool segmentSelected = false;
        bool fhbEnabled = false;
        // Exactly one path with one group: a group of 2 nodes is a segment, and a group of 5 or
        // more enables TagFhb.
        if (allSelectList.Count == 1 && selectedPathNodes.Count == 1)
        {
            if (selectedPathNodes[0].Count == 2)
            {
                segmentSelected = true;
            }
            if (5 <= selectedPathNodes[0].Count)
            {
                fhbEnabled = true;
            }
        }
        SetEnabled(TagFhb, fhbEnabled);

        bool straightEnabled = false;
        bool deleteEnabled = false;
        bool bezierEditEnabled = false;
        bool b2ToNormalEditableEnabled = false;
        bool deletableEnabled = false;
        if (segmentSelected)
        {
            if (selectedPath.IsBezierSegment(selectedNodeList[0], selectedNodeList[1]))
            {
                bezierEditEnabled = true;
                b2ToNormalEditableEnabled = true;
            }
            else
            {
                straightEnabled = true;
                deleteEnabled = true;
                // The segment length is rounded to three decimals through its string form before
                // the comparison.
                decimal segLen = Convert.ToDecimal(ComCs.GetDistance(selectedNodeList[0], selectedNodeList[1]).ToString("0.000"));
                deletableEnabled = !(segLen < 0.0m);
            }
        }
        else if (selectedNodeList.Count == 1)
        {
            // A single selected node allows Bezier editing only when its path IsHandle.
            bezierEditEnabled = selectedNodeList[0].GetComponent<NodeCS>().Path.IsHandle;
        }

        SetEnabled(TagS2n, straightEnabled);
        SetEnabled(TagSdel, deleteEnabled);
        SetEnabled(TagSdent, deletableEnabled);
        SetEnabled(TagErase, deletableEnabled);
        SetEnabled(TagArcBezierCorrect, bezierEditEnabled);
        SetEnabled(TagB2N, b2ToNormalEditableEnabled);

        //全編集モード共通
        if (0 < allSelectList.Count
            && !editMode.Equals(EDIT_MODE.NODE_ADD_MODE)
            && !editMode.Equals(EDIT_MODE.SEGMENT_DRAW_MODE)
            && !editMode.Equals(EDIT_MODE.SQUARE_MODE))
        {
            SetEnabled(TagRemoveNodes, true);
        }
        else
        {
            SetEnabled(TagRemoveNodes, false);
        }

        SetEnabled(TagSelectAll, selectedCount < layer.NodeCount
            && (editMode.Equals(EDIT_MODE.RECT_SELECT_MODE)
            || editMode.Equals(EDIT_MODE.FREE_SELECT_MODE)
            || editMode.Equals(EDIT_MODE.PATH_SELECT_MODE))
        );

        bool NNSenabled = false;
        // NNS needs two selected nodes that do not form one segment and do not sit at the same
        // position.
        if (!segmentSelected && selectedCount == 2 && !ComCs.IsApproximately(selectedNodeList[0], selectedNodeList[1]))
        {
            NNSenabled = true;
        }
        SetEnabled(TagNNS, NNSenabled);

        SetEnabled(TagCopyPaste, false);
        SetEnabled(TagDialogRotate, false);
        SetEnabled(TagDialogResize, false);
        // Copy, rotate and resize need every selected path to be fully selected, outside node-add
        // and segment-draw modes.
        bool rotEnable = 0 < selectedPaths.Count
            && !editMode.Equals(EDIT_MODE.NODE_ADD_MODE) && !editMode.Equals(EDIT_MODE.SEGMENT_DRAW_MODE);

        if (rotEnable)
        {

            foreach (PathCS path in selectedPaths)
            {
                if (path.GetSelectedNodes().Count != path.Nodes.Count)
                {
                    rotEnable = false;
                    break;
                }
            }
            SetEnabled(TagCopyPaste, rotEnable);
            SetEnabled(TagDialogRotate, rotEnable);
            SetEnabled(TagDialogResize, rotEnable);
        }

        // Zoom in hides at index 0, and zoom out hides at the last zList index.
        SetEnabled(TagLBZoomIn, !zIndex.Equals(0));
        SetEnabled(TagLBZoomOut, !zIndex.Equals(zList.Count - 1));
        bool moveEnabled = 0 < selectedCount;
        SetEnabled(TagMoveU, moveEnabled);
        SetEnabled(TagMoveD, moveEnabled);
        SetEnabled(TagMoveL, moveEnabled);
        SetEnabled(TagMoveR, moveEnabled);

        // While a dialog is open, grid pitch and resize are hidden. Otherwise pitch stays within 1
        // to 10, and rotate is shown whenever more than one node is selected, which replaces the
        // earlier rotate setting.
        if (dialogEnable)
        {
            SetEnabled(TagGridPitchDown, false);
            SetEnabled(TagGridPitchUp, false);
            SetEnabled(TagDialogResize, false);
        }
        else
        {
            SetEnabled(TagGridPitchDown, GridPitchMin < gridPitch);
            SetEnabled(TagGridPitchUp, gridPitch < GridPitchMax);
            SetEnabled(TagDialogRotate, 1 < selectedCount);
        }
        SetText("");
    }
    /// <summary>
    /// Each button is shown when IsMoveRate allows stepping rotateAngle by ±10, ±1 or ±0.1 within
    /// the bounds passed.
    /// </summary>
    private void SetRotateRateEnabled()
    {

        SetEnabled(TagRotateRate1U, IsMoveRate(rotateAngle, rotateRate1, rotateRateMin, rotateRateMax));
        SetEnabled(TagRotateRate1D, IsMoveRate(rotateAngle, -rotateRate1, rotateRateMin, 50.000m));
        SetEnabled(TagRotateRate2U, IsMoveRate(rotateAngle, rotateRate2, rotateRateMin, rotateRateMax));
        SetEnabled(TagRotateRate2D, IsMoveRate(rotateAngle, -rotateRate2, rotateRateMin, rotateRateMax));
        SetEnabled(TagRotateRate3U, IsMoveRate(rotateAngle, rotateRate3, rotateRateMin, rotateRateMax));
        SetEnabled(TagRotateRate3D, IsMoveRate(rotateAngle, -rotateRate3, rotateRateMin, rotateRateMax));
    }
    /// <summary>
    /// next is passed to layer.LoadHistory. After a successful load the editor switches to
    /// rectangle selection, and the undo and redo buttons follow the layer's history state.
    /// </summary>
    private void UndoRedo(int next)
    {
        layer.UnSelectAllNode();
        if (layer.LoadHistory(next))
        {
            ChangeMode(EDIT_MODE.RECT_SELECT_MODE);
        }

        SetEnabled(TagUndo, layer.IsUndo());
        SetEnabled(TagRedo, layer.IsRedo());

        Redraw();
    }
    /// <summary>
    /// Cleans the board before taking a snapshot, so that a coincident node or a disabled arc is
    /// never stored. Undo stays hidden in node-add mode, and button states are rebuilt at the end.
    /// </summary>
    private void saveHistory()
    {
        //呼び出し元も削除した履歴を保存してはならない.
        RemoveDuplicationNode();

        List<GameObject> removableNodes = new List<GameObject>();
        foreach (PathCS path in layer.Paths)
        {
            // Arcs whose enabledR is false are collected first and removed after the node loop for
            // each path.
            removableNodes.Clear();
            foreach (GameObject node in path.Nodes)
            {
                if (path.IsArcNode(node) && !path.arcList[node].enabledR)
                {
                    Debug.Log("無効な弧");
                    removableNodes.Add(node);
                }
            }
            foreach (GameObject node in removableNodes)
            {
                path.RemoveArc(node);
            }
        }
        Redraw();
        layer.saveHistory();

        if (editMode.Equals(EDIT_MODE.NODE_ADD_MODE))
        {
            SetEnabled(TagUndo, false);
        }
        else
        {
            SetEnabled(TagUndo, true);
        }

        SetButtonEnabled();
    }

    /// <summary>
    /// Removes at most one coincident node or path per pass, breaks out of the loops and recurses,
    /// because every removal changes the lists being enumerated. It ends when a full pass finds
    /// nothing.
    /// </summary>
    private void RemoveDuplicationNode()
    {
        bool removeTrigger = false;
        GameObject nextNode = null;
        foreach (PathCS path in layer.Paths)
        {
            // A two-node path whose nodes coincide is removed entirely. The break is required
            // because layer.Paths is being enumerated.
            if (path.Nodes.Count == 2)
            {
                if (!IsRemoveNode(path, 0, path.Nodes[1]))
                {
                    continue;
                }
                layer.RemovePath(path);
                removeTrigger = true;//ノード数2からはじかれたときはループを抜ける
                break;
            }
            else if (path.Nodes.Count == 3 && path.Closed && 0 < path.bezierList.Count)
            {
                // For a closed three-node path with Bezier data, each of the three segments,
                // including the wrap-around one, is checked, and the first coincident one is
                // deleted with DeleteSegment.
                for (int i = 0; i <= 2; i++)
                {
                    nextNode = path.GetNextNode(path.Nodes[i]);
                    if (IsRemoveNode(path, i, nextNode))
                    {
                        DeleteSegment(path.Nodes[i], nextNode);
                        removeTrigger = true;
                        break;
                    }
                }
                if (removeTrigger)
                {
                    break;
                }
            }
            else if (3 <= path.Nodes.Count)
            {
                // For three or more nodes, each adjacent pair is checked, and the second node of
                // the first coincident pair is removed. For nodes A,B,B',C, B' is removed.
                for (int i = 1; i < path.Nodes.Count; i++)
                {
                    nextNode = path.Nodes[i];
                    if (IsRemoveNode(path, i - 1, nextNode))
                    {
                        path.ChangeKey(nextNode);
                        path.RemoveNode(nextNode);
                        removeTrigger = true;
                        break;
                    }
                }
                if (removeTrigger)
                {
                    break;
                }
                // Closed paths also check the wrap-around pair of the first and last node, and the
                // last node is removed when they coincide.
                if (path.Closed)
                {
                    nextNode = path.Nodes[path.Nodes.Count - 1];
                    if (IsRemoveNode(path, 0, nextNode))
                    {
                        path.ChangeKey(nextNode);
                        path.RemoveNode(nextNode);
                        removeTrigger = true;
                        break;
                    }
                }
            }
        }
        if (removeTrigger)
        {
            RemoveDuplicationNode();
        }
    }
    /// <summary>
    /// A pair counts as a duplicate when the nodes are approximately at the same place, are not
    /// joined by a Bezier, and the path is not a handle path.
    /// </summary>
    private bool IsRemoveNode(PathCS path, int nodeIndex, GameObject arg2)
    {
        GameObject curNode = path.Nodes[nodeIndex];
        if (ComCs.IsApproximately(curNode, arg2)
            && !path.IsBezierSegment(curNode, arg2) && !path.IsHandle)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Splits the save text on '!' and returns null unless the first piece is "OK". For example,
    /// "OK!abc" gives ["OK","abc"].
    /// </summary>
    private string[] GetSvgcLines(string fileData)
    {

        string[] lines = fileData.Split(downLoadDataDelimi_2);
        if (lines.Length == 0 || !(lines[0].Equals("OK")))
        {
            return null;
        }
        return lines;
    }

    /// <summary>
    /// Returns false without touching the board when the header check fails. Otherwise it reads the
    /// second piece up to the first '^'. It replaces the board, or adds to it in insert mode, then
    /// frames the result and records history.
    /// </summary>
    private bool loadFromSaveFileData(string fileData)
    {

        string[] lines = GetSvgcLines(fileData);
        if (lines != null)
        {

            //デコードした文字列からoauthdものタグを除いた文字列を得る.
            string text = lines[1].Split(downLoadDataDelimi_1)[0];
            // Existing selections are cleared so that in insert mode only the newly loaded paths
            // end up selected.
            layer.UnSelectAllNode();//追加読のために必要
            if (!isInsertMode)
            {
                layer.InitBoard();
            }

            List<PathCS> loadedPaths = layer.loadFromText(text);

            //external insert=========================================
            if (isInsertMode)
            {
                ChangeDefaultMode();
                // Inserted paths are fully selected and the move buttons are shown, so the insert
                // can be positioned at once.
                foreach (PathCS p in loadedPaths)
                {
                    p.SetAllNodeSelect(true);
                }

                bool enabled = 0 < loadedPaths.Count;
                SetEnabled(TagMoveU, enabled);
                SetEnabled(TagMoveD, enabled);
                SetEnabled(TagMoveL, enabled);
                SetEnabled(TagMoveR, enabled);
            }
            //=========================================

            MoveCameraShowAll();
            Redraw();

            ChangeDefaultMode();

            saveHistory();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Casts a ray from the screen point onto the z = 0 plane. When Plane.Raycast returns false,
    /// for a ray parallel to the plane or pointing away from it, the result is Vector3.zero.
    /// </summary>
    private Vector3 unprojectMousePosition(Vector2 inputDevice)
    {

        Vector3 wp = Vector3.zero;
        var mp = new Plane(Vector3.back, Vector3.zero);
        var ray = main_camera.GetComponent<Camera>().ScreenPointToRay(inputDevice);

        if (mp.Raycast(ray, out float distance))
        {
            wp = ray.origin + ray.direction * distance;
        }
        return wp;
    }
    /// <summary>
    /// Builds the list of radius limits for an arc at node. The node must have a next node, since
    /// it is dereferenced without a check.
    /// </summary>
    private List<float> GetMaxR(GameObject node)
    {
        //正しい角度を取得しないと無理
        List<float> rList = new List<float>();

        GameObject nodeNP = node.GetComponent<NodeCS>().PrevNode;
        GameObject nodeN = node;
        GameObject nodeNN = node.GetComponent<NodeCS>().NextNode;
        GameObject nodeNNN = nodeNN.GetComponent<NodeCS>().NextNode;
        float aNPNNN = ComCs.GetAngle(nodeNP, nodeN, nodeNN);
        // Each adjacent edge is shortened by the length already taken by an unselected neighbour's
        // arc, and the shorter edge limits the radius via GetTriangleHeight with half the corner
        // angle.
        float lenNPN = ComCs.GetDistance(nodeN, nodeNP) - GetArcLen(nodeNP);
        float lenNNP = ComCs.GetDistance(nodeN, nodeNN) - GetArcLen(nodeNN);
        rList.Add(ComCs.GetTriangleHeight(aNPNNN / 2, ComCs.GetLower(lenNPN, lenNNP)));

        //2辺目の延長線が3側とぶつからない長さ
        if (nodeNNN != null && nodeNN.GetComponent<NodeCS>().IsSelected)
        {
            float aNNNNP = ComCs.GetAngle(nodeN, nodeNN, nodeNNN);
            float lenNNNN = ComCs.GetDistance(nodeNN, nodeNNN);
            rList.Add(ComCs.GetTriangleHeight(aNNNNP / 2, ComCs.GetLower(lenNNP, lenNNNN)));

            //三辺目でいくら?
            rList.Add(lenNNP * Mathf.Sin(aNPNNN / 2) * Mathf.Sin(aNNNNP / 2) / Mathf.Sin((2 * Mathf.PI - (aNPNNN + aNNNNP)) / 2.0f));

        }
        return rList;
    }

    /// <summary>
    /// 選択弧があるなら距離, ないなら0を返す.
    /// </summary>
    private float GetArcLen(GameObject nodeNP)
    {

        float arcLen = 0;
        if (!nodeNP.GetComponent<NodeCS>().IsSelected && nodeNP.GetComponent<NodeCS>().Path.arcList.ContainsKey(nodeNP))
        {
            ArcLineCs arcT = nodeNP.GetComponent<NodeCS>().Path.GetArc(nodeNP);
            float r = arcT.radius;
            if (0f < r)
            {
                // SetArcBeginEnd is called before enabledR and End are read, so both reflect the
                // current radius.
                arcT.SetArcBeginEnd();
                if (arcT.enabledR)
                {
                    arcLen = Vector3.Distance(arcT.End, nodeNP.transform.position);
                }
            }
        }
        return arcLen;
    }

    /// <summary>
    /// Arc radius goes through EditRate between 0.01 and maxArcValue and is shown with two
    /// decimals. Unlike the erase and dent values, it is not written to PlayerPrefs.
    /// </summary>
    private void SetArcValue(decimal arg)
    {
        arcRadius = EditRate(arg, arcRMin, maxArcValue);
        string tmp = arcRadius.ToString("0.00");
        textArc.text = tmp;

        SetAddArcNodeEnabled();
    }

    /// <summary>
    /// Hidden by default and shown only when exactly one node is selected and the radius differs
    /// from the distance to its previous node, or else from its next node. For example, radius 2.0
    /// with previous distance 2.0 and next distance 3.0 shows it through the second check.
    /// </summary>
    private void SetAddArcNodeEnabled()
    {
        SetEnabled(TagAddArcNode, false);
        float r = (float)arcRadius;
        GameObject editNode = layer.GetOnlyOneSelectedNode();
        if (editNode != null)
        {
            PathCS path = editNode.GetComponent<NodeCS>().Path;
            float arrivableLength = ComCs.GetDistance(editNode, path.GetPrevNode(editNode));
            if (!Mathf.Approximately(r, arrivableLength))
            {
                SetEnabled(TagAddArcNode, true);
            }
            else
            {
                arrivableLength = ComCs.GetDistance(editNode, path.GetNextNode(editNode));
                if (!Mathf.Approximately(r, arrivableLength))
                {
                    SetEnabled(TagAddArcNode, true);
                }
            }
        }
    }
}
