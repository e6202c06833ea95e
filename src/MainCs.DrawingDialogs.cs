/*
 * Renders the editor's nodes, paths, grid dots and selection outlines, and handles hit-testing,
 * status text, dialog and panel switching, local save and load, STL export, corner rounding,
 * directional copy-paste and clamped step settings for the shared MainCs component. Redraw is the
 * central repaint: it sizes and colours every node from the camera distance and the edit mode,
 * then rebuilds the grid and strokes each path. Selection state lives on the nodes and paths of
 * the shared layer, so selecting helpers such as DrawRect and SetAllSelect only change flags and
 * rely on a later Redraw to show them. Several setters store values in PlayerPrefs and refresh
 * button enablement right after clamping through EditRate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using Vectrosity;

using UnityEngine.Networking;

public partial class MainCs : MonoBehaviour
{
    /// <summary>
    /// The password is kept in PlayerPrefs encrypted for the current user (DPAPI), not as plain
    /// text. A value saved as plain text before, which does not decrypt, is read as it stands.
    /// </summary>
    static string GetSavedPass()
    {
        string saved = PlayerPrefs.GetString(PpfKey_UserPass);
        try
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved), null, DataProtectionScope.CurrentUser));
        }
        catch (Exception)
        {
            return saved;
        }
    }

    static void SavePass(string pass)
    {
        PlayerPrefs.SetString(PpfKey_UserPass, Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(pass), null, DataProtectionScope.CurrentUser)));
    }

    void ExecuteDowLoadList(Boolean isInsert)
    {
        // 読込モードを保存
        isInsertMode = isInsert;

        // ダウンロードリストを取得する。
        Dictionary<string, string> fieldValues = new Dictionary<string, string>();
        // The values stored under the user mail and password preference keys, plus the app
        // version, go as form fields key1 to key3.
        fieldValues.Add("key1", PlayerPrefs.GetString(PpfKey_UserMail));
        fieldValues.Add("key2", GetSavedPass());
        fieldValues.Add("key3", appVersion);
        // The same fields go to one of two list addresses, chosen by the Unlock flag.
        if (Unlock)
        {
            postExecute(REQUEST_TYPE.ExecuteDowLoadList, downloadListUrl, fieldValues);
        }
        else
        {
            postExecute(REQUEST_TYPE.ExecuteDowLoadList, lockDownloadListUrl, fieldValues);
        }
    }

    void postExecute(REQUEST_TYPE requestType, string url, Dictionary<string, string> fieldValues)
    {
        // Post is started with no arguments, so the request type, URL and form are stored in these
        // fields just before it runs.
        this.requestType = requestType;
        postUlr = url;
        // A fresh form is built on every call, so fields from an earlier request never carry over.
        wwwFormN = new WWWForm();
        foreach (KeyValuePair<string, string> p in fieldValues)
        {
            wwwFormN.AddField(p.Key, p.Value);
        }
        StartCoroutine(Post());
    }

    void Redraw() // 線と頂点を再描画
    {
        //隠し機能の是非
        float camDistance = main_camera.transform.position.z * -1;
        float node1 = 0;
        float node2 = 0;
        // With nodes shown, unselected nodes use the small size and selected ones the large size;
        // with nodes hidden, unselected nodes scale to zero and selected ones drop to the small
        // size.
        if (nodeShowOn == true)
        {
            node1 = camDistance * nodeSizeS;
            node2 = camDistance * nodeSizeL;
        }
        else
        {
            node1 = camDistance * 0f;
            node2 = camDistance * nodeSizeS;
        }
        GameObject selectedHandle = layer.GetOnlyOneSelectedNode();
        foreach (PathCS path in layer.Paths)
        {
            // Only the first node of each path is passed as the begin node, which gives it the
            // BeginNode colour in DrawNode.
            Boolean isBegin = true;
            foreach (GameObject node in path.Nodes)
            {
                // A handle is visible when its anchor is the single selected node, or when it or
                // an earlier handle of the same anchor is selected; in path select mode handles
                // are always hidden.
                bool isSelectHandle = (selectedHandle == node);
                DrawNode(node, node1, node2, isBegin);
                isBegin = false;
                foreach (GameObject handle in path.GetHandleNodes(node))
                {
                    isSelectHandle = isSelectHandle || handle.GetComponent<NodeCS>().IsSelected;
                    handle.SetActive(isSelectHandle && !editMode.Equals(EDIT_MODE.PATH_SELECT_MODE));
                    DrawNode(handle, node1, node2, false);
                }
            }
        }

        // Order matters: the line buffer is cleared, grid dots are rebuilt, every path adds its
        // strokes, and only then is the buffer drawn once.
        lineDrawer.Clear(gridOn);
        ShowGridLines();

        // Unselected paths are drawn first and selected ones second, so selected strokes end up on
        // top where paths overlap.
        foreach (PathCS seg in layer.Paths)
        {
            if (seg.IsSelectedForDraw() == false)
            {
                seg.Draw(editMode.Equals(EDIT_MODE.PATH_SELECT_MODE));
            }
        }
        foreach (PathCS seg in layer.Paths)
        {
            if (seg.IsSelectedForDraw())
            {
                seg.Draw(editMode.Equals(EDIT_MODE.PATH_SELECT_MODE));
            }
        }
        lineDrawer.Draw();
        // The lasso outline is rebuilt only while free selection is active.
        if (editMode == EDIT_MODE.FREE_SELECT_MODE)
        {
            DrawFreeRect();
        }
    }

    /// <summary>
    /// 画面表示する座標を作成する
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    private string GetVectorPosition(Vector3 position)
    {
        // Both axes use three decimals, e.g. (1.5, -2) gives " x = 1.500 y = -2.000".
        return " x = " + position.x.ToString("0.000") + " y = " + position.y.ToString("0.000");
    }

    void SetText(string message) //状態表示/
    {
        // An empty message means the status is built from the current selection; any other message
        // is shown as given, with the counts appended.
        if (message == "")
        {
            List<GameObject> selectedList = layer.GetAllSelectedNodes();
            Vector3 fPosition = Vector3.zero;
            // One selected node shows its position; two show the first node's position, the
            // distance between them and a direction angle; three may show the angle they form.
            if (selectedList.Count == 1)
            {
                fPosition = ComCs.CloneVector(selectedList[0].transform.position);
                message = GetVectorPosition(fPosition);
            }
            else
            {
                if (2 <= selectedList.Count)
                {
                    if (selectedList.Count == 2)
                    {
                        fPosition = ComCs.CloneVector(selectedList[0].transform.position);
                        float distance = Vector3.Distance(selectedList[0].transform.position, selectedList[1].transform.position);
                        message = GetVectorPosition(fPosition) + " distance = " + distance.ToString("0.000");

                        // The raw direction is adjusted by where the second node lies relative to
                        // the first: to the right and strictly above it is kept, to the right and
                        // not above it loses 2π, and on the left or same column it loses π.
                        horizontalRadian = ComCs.GetDirection(new Vector3(0f, 0f, 0f), new Vector3((selectedList[1].transform.position.x - selectedList[0].transform.position.x), (selectedList[1].transform.position.y - selectedList[0].transform.position.y), 0f));
                        if (selectedList[0].transform.position.x < selectedList[1].transform.position.x)
                        {
                            if (!(selectedList[0].transform.position.y < selectedList[1].transform.position.y))
                            {
                                horizontalRadian = (float)(2 * Math.PI) - horizontalRadian;
                                horizontalRadian *= -1f;
                            }
                        }
                        else
                        {
                            if (selectedList[0].transform.position.y < selectedList[1].transform.position.y)
                            {
                                horizontalRadian = (float)(Math.PI) - horizontalRadian;
                                horizontalRadian *= -1f;
                            }
                            else
                            {
                                horizontalRadian -= (float)(Math.PI);
                            }
                        }
                        // Radians become degrees by dividing by π and multiplying by 180, so a
                        // value of π/4 prints as 45.000.
                        message = message + " A = " + (horizontalRadian / (float)(Math.PI) * 180f).ToString("0.000");
                    }
                    else
                    {
                        if (selectedList.Count == 3)
                        {
                            // The angle is shown only when the path returns exactly three segment
                            // nodes for the first selected node; otherwise only width and height
                            // follow.
                            List<GameObject> node3 = selectedList[0].GetComponent<NodeCS>().Path.GetSelectedSegments(selectedList[0]);
                            if (node3.Count == 3)
                            {
                                float angle = ComCs.GetAngle(node3[0], node3[1], node3[2]);
                                message = message + " A = " + (angle / (float)(Math.PI) * 180f).ToString("0.000");
                            }
                        }
                    }
                    // Width is index 3 minus index 2 and height index 0 minus index 1, matching
                    // the top, bottom, left, right order the name implies.
                    float[] rect = GetTBLR(selectedList);
                    message = message + " W = " + (rect[3] - rect[2]).ToString("0.000");
                    message = message + " H = " + (rect[0] - rect[1]).ToString("0.000");
                }
            }
        }
        // Counts are appended unless the message contains both "distance" and "height"; the
        // two-node text has "distance" only, so it still receives them.
        if (message.IndexOf("distance") < 0 || message.IndexOf("height") < 0)
        {
            int nodeSelectCount = layer.GetAllSelectedPathNodes().Count;
            if (0 < nodeSelectCount)
            {
                message = message + " selected node " + nodeSelectCount.ToString();
            }
            else
            {
                // With no path nodes selected the total node count of the layer is shown instead.
                message = message + " node " + layer.NodeCount.ToString();
            }
            message = message + " path ";
            // The number after " path " is the size of the layer's ListPath.
            message = message + layer.ListPath.Count.ToString();
        }
        textA.text = message;
    }

    private void DrawNode(GameObject node, float nodeSize1, float nodeSize2, bool beginNode)
    {
        bool isSelected = node.GetComponent<NodeCS>().IsSelected;
        Color node1Color = beginNode ? ComCs.colors[ComCs.COLORS.BeginNode] : ComCs.colors[ComCs.COLORS.Node1];
        // The node under the pointer gets the clicking colour and the large size, scaled by camera
        // distance, only while it is selected; unselected it looks like any other node.
        if (node == clickingNode)
        {
            if (isSelected)
            {
                node.GetComponent<MeshRenderer>().material.color = ComCs.colors[ComCs.COLORS.ClickingNode];
                float nodeSize = nodeSizeL * (main_camera.transform.position.z * -1f);
                node.transform.localScale = new Vector3(nodeSize, nodeSize, nodeSize);
            }
            else
            {
                node.GetComponent<MeshRenderer>().material.color = node1Color;
                node.transform.localScale = new Vector3(nodeSize1, nodeSize1, nodeSize1);
            }
        }
        else
        {
            // In path select mode every node gets the second size and only the colour shows
            // selection; in other modes selection changes both colour and size.
            if (editMode.Equals(EDIT_MODE.PATH_SELECT_MODE))
            {
                node.transform.localScale = new Vector3(nodeSize2, nodeSize2, nodeSize2);
                if (isSelected)
                {
                    node.GetComponent<MeshRenderer>().material.color = ComCs.colors[ComCs.COLORS.SelectedNode];
                }
                else
                {
                    node.GetComponent<MeshRenderer>().material.color = node1Color;
                }
            }
            else
            {
                if (isSelected)
                {
                    node.GetComponent<MeshRenderer>().material.color = ComCs.colors[ComCs.COLORS.SelectedNode];
                    node.transform.localScale = new Vector3(nodeSize2, nodeSize2, nodeSize2);
                }
                else
                {
                    node.GetComponent<MeshRenderer>().material.color = node1Color;
                    // nodeSize1 may be zero when nodes are hidden, which makes unselected nodes
                    // vanish.
                    node.transform.localScale = new Vector3(nodeSize1, nodeSize1, nodeSize1);
                }
            }
        }
    }

    private void SetAllSelect()
    {
        List<PathCS> paths = new List<PathCS>();
        // A selected handle takes priority: selection grows to every node of its anchor's path.
        GameObject handle = layer.GetSelectedHandle();
        if (handle != null)
        {
            PathCS path = handle.GetComponent<NodeCS>().Path;
            paths.Add(path.GetAnchor(handle).GetComponent<NodeCS>().Path);
        }
        if (paths.Count == 0)
        {
            // Otherwise each selected path that is only partly selected becomes fully selected.
            List<PathCS> sPaths = layer.GetSelectedPath();
            foreach (PathCS path in sPaths)
            {
                if (path.Nodes.Count.Equals(path.GetSelectedNodeCount()) == false)
                {
                    paths.Add(path);
                }
            }
        }
        // When nothing qualified, every path in the layer is selected, so repeated calls widen the
        // selection from some nodes, to their paths, to the whole layer.
        if (0 < paths.Count)
        {
            foreach (PathCS path in paths)
            {
                path.SetSelectAllNode(true);
            }
        }
        else
        {
            foreach (PathCS path in layer.Paths)
            {
                path.SetSelectAllNode(true);
            }
        }
    }

    private void DrawEditRect()
    {
        dialogEnable = true;
        List<float> nX = new List<float>();
        List<float> nY = new List<float>();
        // The start position of every selected node and its handles is recorded here so the edit
        // can be measured against, or returned to, these positions.
        editNodePositionList.Clear();

        foreach (GameObject node in layer.GetAllSelectedPathNodes())
        {
            nX.Add(node.transform.position.x);
            nY.Add(node.transform.position.y);

            editNodePositionList.Add(node, ComCs.CloneVector(node.transform.position));
            foreach (GameObject handle in node.GetComponent<NodeCS>().Path.GetHandleNodes(node))
            {
                editNodePositionList.Add(handle, ComCs.CloneVector(handle.transform.position));
                handle.GetComponent<NodeCS>().SetSelect(true);
            }
        }

        // Min and Max throw on an empty sequence, so at least one path node must be selected
        // before this runs.
        float minX = nX.Min();
        float maxY = nY.Max();
        float maxX = nX.Max();
        float minY = nY.Min();
        // editRectCenter is the midpoint of the bounding box, e.g. x from 2 to 10 and y from 1 to
        // 5 gives (6, 3).
        editRectCenter = new Vector2((maxX + minX) / 2, (maxY + minY) / 2);

        // Five points are appended, the last repeating the first, so the outline closes.
        rectLines.points3.Add(new Vector3(minX, minY, 0));
        rectLines.points3.Add(new Vector3(minX, maxY, 0));
        rectLines.points3.Add(new Vector3(maxX, maxY, 0));
        rectLines.points3.Add(new Vector3(maxX, minY, 0));
        rectLines.points3.Add(new Vector3(minX, minY, 0));

        rectLines.color = ComCs.colors[ComCs.COLORS.Keisen];
        rectLines.lineWidth = LineWidth3;
        rectLines.Draw3D();
    }

    private void DrawFreeRect()
    {
        // The lasso line is emptied and drawn empty first, which erases the previous outline
        // before the current point list is copied in.
        freeLines.points3.Clear();
        freeLines.Draw3D();

        foreach (Vector3 pos in freeSelectNodeList)
        {
            // Each point is cloned before adding, so the drawn line does not share vectors with
            // freeSelectNodeList.
            freeLines.points3.Add(ComCs.CloneVector(pos));
        }

        freeLines.color = ComCs.colors[ComCs.COLORS.Keisen];
        freeLines.lineWidth = LineWidth3;
        freeLines.Draw3D();
    }

    private void ShowGridLines()
    {
        gridDotS.points3.Clear();
        gridDotM.points3.Clear();

        if (gridOn)
        {
            // Fixed limits bound the dot area; each side is then narrowed to the visible region
            // between the left panel and the right panel, whichever is tighter.
            float left = -halfWidth;
            float right = halfWidth;
            float bottom = -halfHeight;
            float top = halfHeight;
            // Screen x panelWidth + 2 and Screen.width - panelWidth - 2 sit just inside the two
            // panels, so no dots are placed behind them.
            Vector3 diff1 = unprojectMousePosition(new Vector2(panelWidth + 2, 2f));
            Vector3 diff2 = unprojectMousePosition(new Vector2(Screen.width - panelWidth - 2, Screen.height - 2));

            if (left < diff1.x)
            {
                left = diff1.x;
            }
            if (right > diff2.x)
            {
                right = diff2.x;
            }
            if (bottom < diff1.y)
            {
                bottom = diff1.y;
            }
            if (top > diff2.y)
            {
                top = diff2.y;
            }

            float gridpit = GetMinGridRate();

            // whiteDot is the spacing of the brighter dots: pitch 1, 2 or 5 gives 10, pitch 3, 4
            // or 6 gives 12, any other pitch twice its value, e.g. pitch 3 makes every fourth dot
            // bright.
            float whiteDot = 0;
            switch (gridpit)
            {
                case 1f:
                case 2f:
                case 5f:
                    whiteDot = 10f;
                    break;
                case 3f:
                case 4f:
                case 6f:
                    whiteDot = 12f;
                    break;
                default:
                    whiteDot = gridpit * 2f;
                    break;
            }

            // Loops start at zero and step outward on each side, so dots always line up with the
            // origin; the outer variable named y walks the horizontal axis and is passed as the x
            // argument.
            for (float y = 0; y <= right; y += gridpit)
            {
                for (float x = 0; x <= top; x += gridpit)
                {
                    AddDotLines(y, x, left, right, top, bottom, whiteDot);
                }
                for (float x = -(gridpit); x >= bottom; x -= gridpit)
                {
                    AddDotLines(y, x, left, right, top, bottom, whiteDot);
                }
            }

            // The negative side starts one pitch below zero so the zero column is not added twice.
            for (float y = -(gridpit); y >= left; y -= gridpit)
            {
                for (float x = 0; x <= top; x += gridpit)
                {
                    AddDotLines(y, x, left, right, top, bottom, whiteDot);
                }
                for (float x = -(gridpit); x >= bottom; x -= gridpit)
                {
                    AddDotLines(y, x, left, right, top, bottom, whiteDot);
                }
            }
        }

        // Colours are set after the point lists are filled; when the grid is off both lists stay
        // empty and the draws clear any old dots.
        gridDotS.SetColor(ComCs.colors[ComCs.COLORS.GridDotGray]);
        gridDotM.SetColor(ComCs.colors[ComCs.COLORS.GridDotWhite]);
        gridDotS.Draw3D();
        gridDotM.Draw3D();
    }

    private void AddDotLines(float x, float y, float left, float right, float top, float bottom, float whiteDot)
    {
        // When zoomed out to camera z of -20 or farther, dots split into two tones; closer in,
        // every dot goes to the bright list.
        if (main_camera.transform.position.z <= -20f)
        {
            // Bounds are strict, so a dot exactly on a limit is left out.
            if ((left < x && x < right && bottom < y && y < top))
            {
                // A dot is bright only where both coordinates are multiples of whiteDot, e.g. (20,
                // 10) with whiteDot 10, but not (20, 5).
                if ((x % whiteDot) == 0f && (y % whiteDot) == 0f)
                {
                    gridDotM.points3.Add(new Vector3(x, y, LineZ));
                }
                else
                {
                    gridDotS.points3.Add(new Vector3(x, y, LineZ));
                }
            }
        }
        else
        {
            if ((left < x && x < right && bottom < y && y < top))
            {
                gridDotM.points3.Add(new Vector3(x, y, LineZ));
            }
        }
    }

    /// <summary>
    /// Outlines the drag from its start corner to the current pointer and, in rectangle select
    /// mode, selects what the drag covers.
    /// </summary>
    private void DrawRect(Vector3 initPosition, Vector3 nowPosition)
    {
        // The two other corners combine x and y from both positions; the start is repeated to
        // close the outline.
        rectLines.points3.Add(initPosition);
        rectLines.points3.Add(new Vector3(nowPosition.x, initPosition.y, 0));
        rectLines.points3.Add(nowPosition);
        rectLines.points3.Add(new Vector3(initPosition.x, nowPosition.y, 0));
        rectLines.points3.Add(initPosition);

        rectLines.color = ComCs.colors[ComCs.COLORS.Keisen];
        rectLines.lineWidth = LineWidth3;
        rectLines.Draw3D();
        if (editMode.Equals(EDIT_MODE.RECT_SELECT_MODE))
        {
            foreach (GameObject node in layer.GetAllNodes())
            {
                // Nodes on the edge count as inside, and the handles of each captured node are
                // selected with it.
                if (IsRectIn(initPosition, nowPosition, node.transform.position))
                {
                    PathCS path = node.GetComponent<NodeCS>().Path;
                    path.SetSelectNode(node, true);
                    path.SetSelectHandle(node, true);
                }
            }
            // When the box holds no node, segments crossing either diagonal of the box are
            // collected instead.
            if (layer.GetAllSelectedPathNodes().Count == 0)
            {
                List<GameObject> nodes = new List<GameObject>();
                foreach (PathCS path in layer.Paths)
                {
                    GameObject prev = null;
                    // For a closed path the last node is the starting prev, so the closing segment
                    // from last to first is tested as well.
                    if (path.Closed)
                    {
                        prev = path.Nodes[path.Nodes.Count - 1];
                    }
                    foreach (GameObject node in path.Nodes)
                    {
                        if (prev != null)
                        {
                            if (IsCross(prev.transform.position, node.transform.position, initPosition, nowPosition))
                            {
                                nodes.Add(prev);
                                nodes.Add(node);
                            }
                        }
                        prev = node;
                    }
                }
                // One crossing segment is selected outright; two are selected only if
                // ComCs.IsInteresection accepts their four nodes; three or more select nothing.
                bool intersection = (nodes.Count == 2);
                if (nodes.Count == 4)
                {
                    intersection = ComCs.IsInteresection(nodes[0], nodes[1], nodes[2], nodes[3]);
                }
                if (intersection)
                {
                    foreach (GameObject node in nodes)
                    {
                        node.GetComponent<NodeCS>().SetSelect(true);
                    }
                }
            }
        }
    }

    private Boolean IsSegmentExists()
    {
        // True as soon as any path has two or more nodes, that is, at least one segment exists.
        Boolean ret = false;
        foreach (PathCS path in layer.Paths)
        {
            if (1 < path.Nodes.Count)
            {
                ret = true;
                break;
            }
        }
        return ret;
    }

    // p3とp4を対角にした矩形の対角線とnodeA-nodeB線分が交差しているか判定
    private Boolean IsCross(Vector3 nodeA, Vector3 nodeB, Vector3 p3, Vector3 p4)
    {
        if (intersect(nodeA, nodeB, p3, p4))
        {
            return true;
        }
        // The second diagonal joins the other two corners of the box, (p3.x, p4.y) and (p4.x,
        // p3.y).
        if (intersect(nodeA, nodeB, new Vector3(p3.x, p4.y), new Vector3(p4.x, p3.y)))
        {
            return true;
        }
        return false;
    }

    private Boolean intersect(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        // Each product compares which side of one line the two ends of the other lie on; both must
        // be strictly negative, so touching at an end or lying on the same line does not count.
        if (((p1.x - p2.x) * (p3.y - p1.y) + (p1.y - p2.y) * (p1.x - p3.x)) *
            ((p1.x - p2.x) * (p4.y - p1.y) + (p1.y - p2.y) * (p1.x - p4.x)) < 0
            &&
            ((p3.x - p4.x) * (p1.y - p3.y) + (p3.y - p4.y) * (p3.x - p1.x)) *
            ((p3.x - p4.x) * (p2.y - p3.y) + (p3.y - p4.y) * (p3.x - p2.x)) < 0)
        {
            return true;
        }

        return false;
    }

    private bool IsRectIn(Vector3 startPosition, Vector3 endPosition, Vector3 targetPosition)
    {
        bool ret = false;
        float sY = startPosition.y;
        float eY = endPosition.y;
        // Each axis is put in order first, so the drag may start at any corner; edges are
        // inclusive.
        SortValue(ref sY, ref eY);

        float sX = startPosition.x;
        float eX = endPosition.x;
        SortValue(ref sX, ref eX);

        if ((sX <= targetPosition.x && 
             targetPosition.x <= eX)
            &&
            (sY <= targetPosition.y && 
             targetPosition.y <= eY))
        {
            ret = true;
        }
        return ret;
    }

    private bool IsTouchArea(float argX)
    {
        // Only x between the left panel, panelWidth wide, and the right panel counts, e.g. width
        // 1280 accepts 250 < x < 1030.
        return (panelWidth < argX && argX < Screen.width - panelWidth);
    }

    private void ShowFileDialog(Boolean onLine)
    {
        if (isInsertMode)
        {
            SetEnabled(TagNew, false);
            SetEnabled(TagLoad, false);
            SetEnabled(TagSave, false);
            SetEnabled(TagUpLoad, false);
            inputMemo.gameObject.SetActive(false);
        }
        else
        {
            SetEnabled(TagNew, true);
            SetEnabled(TagLoad, true);
            // Saving needs at least one segment and a node count no higher than NodeLimit.
            bool enabled = (IsSegmentExists() &&
                           !(layer.NodeCount > NodeLimit));
            SetEnabled(TagSave, enabled);
        }
        SetEnabled(TagLink, onLine);
        ShowDialog(canvasFile);

        int fileHeight = 740;
        int gridHeight = 510;
        int heigthAdj = 40;
        int scrollbarWidth = 20;
        // Offline, the panel shrinks to 120 high and the list grid, text adjustment and scrollbar
        // are collapsed to zero.
        if (onLine == false)
        {
            fileHeight = 120;
            gridHeight = 0;
            heigthAdj = 0;
            scrollbarWidth = 0;
        }

        panelFileRect.sizeDelta = new Vector2(330,fileHeight);
        gridFileRect.sizeDelta = new Vector2(gridFileRect.sizeDelta.x, gridHeight);
        textFileRect.sizeDelta = new Vector2(textFileRect.sizeDelta.x, heigthAdj);
        vScrollbarFileRect.sizeDelta = new Vector2(scrollbarWidth, vScrollbarFileRect.sizeDelta.y);
    }

    private void ShowOffLineFileDialog(OFFLINE_MODE errPattern)
    {
        // The list is emptied first so entries from an earlier online request do not show; both
        // error cases show the same text, and only ERR also disables the id and password control.
        downLoadList.ClearItem();
        SetEnabled(TagUpLoad, false);
        switch (errPattern)
        {
            case OFFLINE_MODE.ERR:
                textMessage.text = "network error";
                SetEnabled(TagIdPwShow, false);
                break;
            case OFFLINE_MODE.ALONE:
                textMessage.text = "network error";
                break;
        }
        ShowFileDialog(false);
    }

    private void ShowDialog(Canvas canvas)
    {
        SetPanelMode(Panel_TL2, Panel_TR2);
        dialogEnable = true;
        canvas.enabled = true;
        canvas.GetComponent(typeof(RectTransform));
        // The dialog canvas is centred on the screen, using half the width and height rounded
        // down.
        canvas.transform.position =
            new Vector2(Mathf.FloorToInt(Screen.width / 2),
                        Mathf.FloorToInt(Screen.height / 2));

        foreach (KeyValuePair<string, PanelCs> p in panelList)
        {
            p.Value.HidePanel();
        }
        panelList[Panel_TL2].ShowPanel();
        panelList[Panel_TR2].ShowPanel();
    }

    private void HideAllDialog()
    {
        // The wait counter is set to 2 as dialogEnable is cleared; all five dialog canvases are
        // then disabled and the normal panel pair shown.
        dialogEnableWait = 2;
        dialogEnable = false;
        canvasFile.enabled = false;
        canvasOption1.enabled = false;
        canvasOption2.enabled = false;
        canvasOption3.enabled = false;
        canvasOption4.enabled = false;

        foreach (KeyValuePair<string, PanelCs> p in panelList)
        {
            p.Value.HidePanel();
        }
        panelList[Panel_TL].ShowPanel();
        panelList[Panel_TR].ShowPanel();
    }

    private void SetPanelMode(string panelL, string panelR)
    {
        foreach (KeyValuePair<string, PanelCs> p in panelList)
        {
            p.Value.HidePanel();
        }
        panelList[panelL].ShowPanel();
        panelList[panelR].ShowPanel();
    }

    private void SetNormalMode()
    {
        dialogEnable = false;
        SetPanelMode(Panel_TL, Panel_TR);
    }

    private void ClickRadioButton(string clickKey)
    {
        foreach (string key in radioButtons)
        {
            // Exactly the button whose key equals clickKey is checked and all other radio buttons
            // unchecked; a key not in radioButtons leaves all unchecked.
            ButtonList[key].GetComponent<ButtonController>().SetCheck(key.Equals(clickKey));
        }
    }

    /// <summary>
    /// ローカルファイル保存
    /// </summary>
    /// <returns></returns>
    private Boolean SaveLocal()
    {
        Boolean ret = false;
        String sendData = layer.GetSerializeData();
        // An empty serialization writes nothing and returns false, so an existing saved file is
        // kept.
        if (0 < sendData.Length)
        {
            // The single file saveData.txt in Application.persistentDataPath is overwritten on
            // every save.
            StreamWriter writer = new StreamWriter(Application.persistentDataPath + "/" + saveFileName);
            writer.Write(sendData);
            writer.Flush();
            writer.Close();
            ret = true;
        }
        return ret;
    }

    /// <summary>
    /// ローカルファイル読込
    /// </summary>
    /// <returns></returns>
    private String LoadLocal()
    {
        string txt = "";
        // StreamReader throws when the file does not exist; nothing here catches it, so the caller
        // receives the exception.
        StreamReader reader = new StreamReader(Application.persistentDataPath + "/" + saveFileName);
        txt = reader.ReadToEnd();
        reader.Close();
        return txt;
    }

    private void SaveStlFile()
    {
        List<PathCS> paths = layer.GetSelectedPath();
        // Export needs at least one selected path, and every selected path must be closed.
        Boolean exportable = (0 < paths.Count);
        foreach (PathCS path in paths)
        {
            // Every selected path is marked fully selected, even when the check fails and nothing
            // is exported.
            path.SetAllNodeSelect(true);
            if (!path.Closed) exportable = false;
        }
        if (exportable)
        {
            layer.UnSelectAllNode();
            List<List<Vector3>> lists = new List<List<Vector3>>();
            foreach (PathCS path in paths)
            {
                // Drawing each path fills its drawPoints; the last entry is dropped before the
                // list is handed on, and the path is then removed from the layer.
                path.Draw(false);
                path.drawPoints.RemoveAt(path.drawPoints.Count - 1);
                lists.Add(path.drawPoints);
                layer.RemovePath(path);
            }
            // The polygon and the STL text are built from the collected point lists before
            // UndoRedo(0) reloads the current history entry, which brings the removed paths back.
            PolygonUtil polygon = new PolygonUtil(lists, 2f);
            StlUtil stl = new StlUtil();
            string stlData = stl.GetStlLines(polygon);
            UndoRedo(0);
            WindowsFileIO stlFileIO = new WindowsFileIO();
            stlFileIO.SaveTextFile("stl", stlData);
        }
    }

    private void SetSelectedNodesR(float radius)
    {
        foreach (GameObject node in layer.GetAllSelectedPathNodes())
        {
            PathCS path = node.GetComponent<NodeCS>().Path;
            // Only selected nodes where the path reports a corner are rounded; Bezier curves on
            // either side are removed first, then the arc of the given radius is added.
            if (path.IsCorner(node))
            {
                GameObject prev = path.GetPrevNode(node);
                GameObject next = path.GetNextNode(node);
                if (path.IsBezierSegment(node, prev))
                {
                    path.RemoveBezier(node, prev);
                }
                if (path.IsBezierSegment(node, next))
                {
                    path.RemoveBezier(node, next);
                }

                path.AddArc(node, radius);
            }
        }
    }

    // コピー&ペースト
    private void CopyPastePath(Vector2 copyDirection)
    {
        // copyPasteCurrent counts copies in whole steps, e.g. pasting right then up from (0, 0)
        // reaches (1, 1).
        copyPasteCurrent.x += copyDirection.x;
        copyPasteCurrent.y += copyDirection.y;
        SetEnabled(TagCopyPasteCommit, true);
        SetEnabled(TagCopyPasteRate1U, false);
        SetEnabled(TagCopyPasteRate1D, false);
        SetEnabled(TagCopyPasteRate2U, false);
        SetEnabled(TagCopyPasteRate2D, false);
        SetEnabled(TagCopyPasteRate3U, false);
        SetEnabled(TagCopyPasteRate3D, false);
        SetEnabled(TagCopyPasteUp, false);
        SetEnabled(TagCopyPasteDown, false);
        SetEnabled(TagCopyPasteLeft, false);
        SetEnabled(TagCopyPasteRight, false);

        // Direction buttons come back only if the free capacity, NodeLimit minus the layer's node
        // count, can hold another copy of the selected nodes.
        int currentNodeCount = layer.GetAllSelectedNodes().Count;
        int restNodeCount = NodeLimit - layer.NodeCount;
        if (currentNodeCount <= restNodeCount)
        {
            SetEnabled(TagCopyPasteUp, true);
            SetEnabled(TagCopyPasteDown, true);
            SetEnabled(TagCopyPasteLeft, true);
            SetEnabled(TagCopyPasteRight, true);
            foreach (Vector2 before in copyPasteHistory)
            {
                // A direction stays disabled when its neighbouring step is already in the history:
                // Up when an entry is one step above, Down one below, Left one to the left and
                // Right one to the right.
                if (copyPasteCurrent.x == before.x && copyPasteCurrent.y == before.y - 1f)
                {
                    SetEnabled(TagCopyPasteUp, false);
                }
                if (copyPasteCurrent.x == before.x && copyPasteCurrent.y == before.y + 1f)
                {
                    SetEnabled(TagCopyPasteDown, false);
                }
                if (copyPasteCurrent.x == before.x + 1f && copyPasteCurrent.y == before.y)
                {
                    SetEnabled(TagCopyPasteLeft, false);
                }
                if (copyPasteCurrent.x == before.x - 1f && copyPasteCurrent.y == before.y)
                {
                    SetEnabled(TagCopyPasteRight, false);
                }
            }
        }

        // The current step is recorded after the checks.
        copyPasteHistory.Add(copyPasteCurrent);

        Vector2 wh = GetWidthHeight(layer.GetAllSelectedPathNodes());
        float x = 0;
        if (copyDirection.x != 0)
        {
            // The shift is the selection's size plus the gap, in the copy direction, e.g. width
            // 20, gap 5 and direction x -1 give x = -25.
            x = (wh.x + (float)copyPasteRate) * copyDirection.x;
        }
        float y = 0;
        if (copyDirection.y != 0)
        {
            y = (wh.y + (float)copyPasteRate) * copyDirection.y;
        }
        Vector3 diff = new Vector3(x, y, 0);
        List<PathCS> paths = layer.GetSelectedPath();
        if (0 < paths.Count)
        {
            // Originals are deselected and each copy selected, so the next paste copies the copies
            // and moves on from their place.
            layer.UnSelectAllNode();
            List<PathCS> newPaths = new List<PathCS>();
            foreach (PathCS path in paths)
            {
                // ディープコピー
                string serializeData = layer.GetSerializeDataPath("0", path);

                // ペーストされた座標の変換
                newPaths.Add(layer.AddNodeFromText(serializeData, diff));
            }
            // Each batch of new paths is kept in copyPastePaths; with no selected path the step is
            // still recorded but nothing is pasted.
            foreach (PathCS path in newPaths)
            {
                path.SetAllNodeSelect(true);
            }

            copyPastePaths.Add(newPaths);
        }
    }

    private bool SetPathColor(string button)
    {
        // Only TagColorPalette1 picks the first palette colour; any other button gets the second.
        Color color = ComCs.colors[button.Equals(TagColorPalette1) ? ComCs.COLORS.Pallette1 : ComCs.COLORS.Pallette2];
        bool isUpdate = false;
        List<PathCS> paths = layer.GetSelectedPath();
        foreach (PathCS path in paths)
        {
            if (path.StrokeColor.Equals(color) == false)
            {
                path.StrokeColor = color;
                isUpdate = true;
            }
        }
        // True only when at least one selected path actually changed colour.
        return isUpdate;
    }

    private void ChangeColorPalette(string button)
    {
        colorSelectedButton = button;
        if (colorSelectedButton.Equals(TagColorChange1))
        {
            // Sets the colour given to paths added later; existing paths keep theirs.
            layer.PathAddColor = ComCs.colors[ComCs.COLORS.Pallette1];
        }
        else
        {
            layer.PathAddColor = ComCs.colors[ComCs.COLORS.Pallette2];
        }
        SetButtonEnabled();
    }

    private Boolean IsMoveRate(Decimal src, Decimal arg1, Decimal minValue, Decimal maxValue)
    {
        Decimal val = src + arg1;
        // Raising is refused only when src is already at or above maxValue, so src + arg1 may pass
        // it; lowering is refused when src + arg1 would fall below minValue, e.g. 0.1 - 0.1
        // against a minimum of 0.1.
        if (0 < arg1)
        {
            if (maxValue <= src)
            {
                return false;
            }
        }
        else
        {
            if (val < minValue)
            {
                return false;
            }
        }
        return true;
    }

    private void SetMoveRateValue(decimal arg)
    {
        // Clamped to keyMoveMin up to 50 and shown with three decimals, e.g. 2.5 shows "2.500 mm".
        keyMoveRate = EditRate(arg, keyMoveMin, moveRateMax);
        string val = keyMoveRate.ToString("0.000") + " mm";
        textMoveRate.text = val;
        SetEnabled(TagMoveRate1U, true);
        // Up buttons are always enabled; the first down button needs a value above 1, the others
        // need a step of 0.1 or keyMoveMin to stay at or above keyMoveMin.
        SetEnabled(TagMoveRate1D, (1 < keyMoveRate));
        SetEnabled(TagMoveRate2U, true);
        SetEnabled(TagMoveRate2D, IsMoveRate(keyMoveRate, -keyMoveMoveRate2, keyMoveMin, moveRateMax));
        SetEnabled(TagMoveRate3U, true);
        SetEnabled(TagMoveRate3D, IsMoveRate(keyMoveRate, -keyMoveMin, keyMoveMin, moveRateMax));
    }

    private void SetCopyPasteRateValue(decimal arg)
    {
        // The gap may be zero, so the copies can touch; every down button is enabled only while
        // the gap is above zero.
        copyPasteRate = EditRate(arg, 0, 50m);
        string val = copyPasteRate.ToString("0.000") + " mm";
        textCopyPasteRate.text = val;
        SetEnabled(TagCopyPasteRate1U, true);
        SetEnabled(TagCopyPasteRate1D, (0 < copyPasteRate));
        SetEnabled(TagCopyPasteRate2U, true);
        SetEnabled(TagCopyPasteRate2D, (0 < copyPasteRate));
        SetEnabled(TagCopyPasteRate3U, true);
        SetEnabled(TagCopyPasteRate3D, (0 < copyPasteRate));
    }

    private void SetRotateRateValue(decimal arg)
    {
        // Clamped to 0.1 to 90 degrees; the preference stores the one-decimal text, so 12.34 is
        // shown and saved as "12.3" while the field keeps 12.34.
        rotateAngle = EditRate(arg, rotateRateMin, rotateRateMax);
        string val = rotateAngle.ToString("0.0");
        textRotateRate.text = "∠ " + val + "°";
        PlayerPrefs.SetString(PpfKey_RotateRate, val);
        PlayerPrefs.Save();
        SetRotateRateEnabled();
    }

    private void SetGridPitchValue(decimal arg)
    {
        // Clamped to 1 to 10 and stored without decimals, e.g. 2.6 saves as "3"; Redraw rebuilds
        // the grid dots for the new pitch.
        gridPitch = EditRate(arg, GridPitchMin, GridPitchMax);
        string val = gridPitch.ToString("0");
        textGridPitch.text = val + " mm";
        PlayerPrefs.SetString(PpfKey_GridPitch, val);
        PlayerPrefs.Save();
        Redraw();
    }

    private decimal EditRate(decimal arg, decimal min, decimal max)
    {
        decimal val = arg;
        // Values below min become min and above max become max, e.g. 75 with 0 to 50 gives 50.
        if (val < min)
        {
            val = min;
        }
        else
        {
            if (max < val)
            {
                val = max;
            }
        }
        return val;
    }
}
