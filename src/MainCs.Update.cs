/*
 * Runs the whole editor once per frame. Each frame it first deals with the result of a pending web
 * request, then turns wheel, keyboard and button input into a command tag, runs that tag through
 * one large switch, and last handles mouse or touch press, drag and release on the drawing area.
 * Buttons, shortcuts, the wheel and pinch gestures all write to the shared ClickedTag field, which
 * is cleared before the switch runs, so each command runs once. Commands that change the drawing
 * end with saveHistory so undo and redo can reach that state. While a dialog is open, dialogEnable
 * stops the pointer handling and shortcuts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vectrosity;
using UnityEngine;
using UnityEngine.UI;

public partial class MainCs : MonoBehaviour
{

    /// <summary>
    /// Returns early in five cases: while a request result or a request in flight is pending, while
    /// dialogEnableWait counts down, while a dialog is open, and when the pointer is outside the
    /// drawing area. Only the last part of the method edits nodes from pointer input.
    /// </summary>
    void Update()
    {

        // postRet holds the outcome of the last web request. Any value other than non makes this
        // frame do nothing but react to that outcome, and this includes wait, so the editor
        // ignores all input until the request settles.
        if (this.postRet != POST_RET.non) {
            
            // A tag queued by a button press while the request was pending is dropped here, so it
            // never runs after the response arrives.
            MainCs.ClickedTag = "";
			// On failure, only an upload closes the open dialogs first. For the other request
			// types the offline error dialog opens on top of what is already shown.
			if (this.postRet == POST_RET.failure) {
                if (this.requestType == REQUEST_TYPE.ExecuteUpLoad) {
                    HideAllDialog();
                }
                ShowOffLineFileDialog(OFFLINE_MODE.ERR);
            }else if (this.postRet == POST_RET.success){
                if (this.requestType == REQUEST_TYPE.ExecuteUpLoad) {
                    // The memo that was just sent is kept in downLoadMemo, and the next list
                    // response writes it back into the memo box instead of the node-count default.
                    MainCs.downLoadMemo = this.inputMemo.text;
                    HideAllDialog();
                } else if (this.requestType == REQUEST_TYPE.ExecuteDowLoadSvgData) {
                    HideAllDialog();
                    // The server response goes to the same parser used for local files; local
                    // loads prepend "OK!" to their text so both arrive in the same shape. A false
                    // result shows the offline error dialog.
                    if (! this.loadFromSaveFileData(this.postResponse) ) {
                        ShowOffLineFileDialog(OFFLINE_MODE.ERR);
                    }
                } else if (this.requestType == REQUEST_TYPE.ExecuteDowLoadList) {
                    bool err = false;
                    // The list response is '!'-separated. The first field is a status or the
                    // upload limit, each middle field is one entry, and the loop below skips the
                    // last field. For example "5!a^b^c^d!e^f^g^h!" splits into four parts: limit
                    // 5, two entries and an empty tail.
                    string[] textArr = this.postResponse.Split(MainCs.downLoadDataDelimi_2);
                    if (0 < textArr.Length){
                        // "passcheckNG" marks rejected credentials. The list is still cleared and
                        // any further fields are still turned into items.
                        if (textArr[0].Equals("passcheckNG")) {
                            err = true;
                        } else if (textArr[0].Equals("memo_1")){
                            // "memo_1" gives a fixed limit of 20. Any other first field is read as
                            // the limit itself, and a first field that is not a whole number (a
                            // server error text) gives a limit of 0, so uploading is refused.
                            this.UploadLimit = 20;
                        } else {
                            int.TryParse(textArr[0], out this.UploadLimit);
                        }
                        // The list is rebuilt from scratch on every response, so entries from an
                        // earlier response never remain.
                        this.downLoadList.ClearItem();
                        List<string> strList = new List<string>(textArr);
                        for (int idx = 1; idx < strList.Count - 1 ; idx++){
                            string[] strArr = strList[idx].Split(MainCs.downLoadDataDelimi_1);
                            // Each entry needs at least four '^'-separated parts or the indexing
                            // throws. Each item is given TagDownLoadSvgData, so picking it comes
                            // back through the switch below as a download request.
                            this.downLoadList.AddItem(strArr[0], strArr[1], strArr[2], strArr[3], TagDownLoadSvgData);
                        }
                    }
                    // Length counts every field, including the status field and the empty tail.
                    // With a limit of 20 and 18 entries, Length is 20, which is not below 20, so
                    // uploading is refused.
                    bool canUpload = ( textArr.Length < this.UploadLimit);
                    int nodeCount = this.layer.NodeCount;
                    // Uploading needs four things: accepted credentials, room left under the
                    // limit, at least one segment, and a node count not above NodeLimit. A count
                    // equal to NodeLimit still passes.
                    bool enableWrite = (! err) && canUpload && (this.IsSegmentExists()) && (! (NodeLimit < nodeCount));
                    // Only the first matching case sets the message. If writing is blocked only
                    // because there is no segment while the drawing has two or more nodes, no case
                    // matches and the previous message stays.
                    if (err){
                        this.textMessage.text = "ID or password is incorrect";
                    } else if (this.isInsertMode){
                        this.textMessage.text = "";
                    } else if (enableWrite) {
                        this.textMessage.text = "upload memo";
                        // The memo box shows the memo from the last successful upload. Otherwise
                        // it gets a default naming the node count, e.g. "node count 42".
                        if (MainCs.downLoadMemo != ""){
                            this.inputMemo.text = MainCs.downLoadMemo;
                        } else {
                            this.inputMemo.text = "node count " + nodeCount;
                        }
                    }else if (! canUpload){
                        this.textMessage.text = "upload file count limit " + this.UploadLimit;
                    } else if (NodeLimit < nodeCount){
                        this.textMessage.text = "node count over " + NodeLimit;
                    } else if (nodeCount < 2){
                        this.textMessage.text = "";
                    }
                    // The upload button and the memo box are always shown or hidden together, and
                    // the dialog opens only after they are set.
                    this.SetEnabled( MainCs.TagUpLoad, enableWrite);
                    this.inputMemo.gameObject.SetActive(enableWrite);
                    this.ShowFileDialog(true);
                }
            }
            // A result of wait means a request is still in flight, so both fields are kept for a
            // later frame. Every other outcome is used up here by resetting postRet and
            // requestType.
            if (this.postRet != POST_RET.wait){
                this.postRet = POST_RET.non;
                this.requestType = REQUEST_TYPE.non;
            }
            return ;
        }
        
        // frameCount goes up once per frame. Each time Time.time passes nextTime, the count
        // becomes the FPS text and starts again from zero.
        this.frameCount++;

        if (Time.time >= this.nextTime) {
        
            this.fps = "FPS : " + this.frameCount;
            this.frameCount=0;

            // nextTime moves forward by one second instead of being set to Time.time plus one.
            // After a long stall the next frames report in quick succession until nextTime catches
            // up.
            this.nextTime += 1;
        }

        if (! this.dialogEnable )
        {
            // With no dialog open, the rectangle outline points are cleared every frame, so the
            // outline only holds points added later in this same frame.
            this.rectLines.points3.Clear();
            // A positive wheel axis means zoom in and a negative one means zoom out. The tag is
            // run by the switch later in this same frame.
            float scrollWheel = Input.GetAxis("Mouse ScrollWheel");
            if (0 < scrollWheel)
            {
                MainCs.ClickedTag = MainCs.TagLBZoomIn;
            }
            else if (scrollWheel < 0)
            {
                MainCs.ClickedTag = MainCs.TagLBZoomOut;
            }

        }

        // shortCutKey is re-armed only when none of the listed keys is held. Each shortcut clears
        // it, so holding a key fires the shortcut once and not once per frame. Ctrl and Shift are
        // not in the list, so keeping them held does not block re-arming.
        if (!Input.GetKey(KeyCode.A)
        && !Input.GetKey(KeyCode.Z)
        && !Input.GetKey(KeyCode.Y)
        && !Input.GetKey(KeyCode.C)
        && !Input.GetKey(KeyCode.V)
        && !Input.GetKey(KeyCode.S)
        && !Input.GetKey(KeyCode.L)
        && !Input.GetKey(KeyCode.U)
        && !Input.GetKey(KeyCode.Delete)
        && !Input.GetKey(KeyCode.Escape)
        && !Input.GetKey(KeyCode.UpArrow)
        && !Input.GetKey(KeyCode.LeftArrow)
        && !Input.GetKey(KeyCode.RightArrow)
        && !Input.GetKey(KeyCode.DownArrow))
        {
            this.shortCutKey = true;
        }

        // Shortcuts are ignored while a dialog is open. Ctrl takes priority over Shift, and plain
        // keys are handled only when neither modifier is held.
        if (this.shortCutKey && ! this.dialogEnable )
        {

            // Shift+Ctrl+U toggles Unlock. Unlock later chooses which URLs the file dialog, SVG
            // download and link use, and whether the file dialog fetches the server list at all.
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.U)){
                this.shortCutKey = false;
                print("scU");
                this.Unlock = ! this.Unlock;
                // Unlock is stored as 1 or -1, not 1 or 0.
                PlayerPrefs.SetInt(MainCs.PpfKey_Unlock, this.Unlock ? 1 : -1);

            }

            if (Input.GetKey(KeyCode.LeftControl))
            {
                this.KeyInput(KeyCode.A, MainCs.TagSelectAll);
                this.KeyInput(KeyCode.Y, MainCs.TagRedo);
                this.KeyInput(KeyCode.Z, MainCs.TagUndo);

                // Ctrl+Down lowers the move rate only while it is above 1, and Ctrl+Up always
                // raises it. The step size is decided in TagMoveRate0U and TagMoveRate0D below.
                if (Input.GetKey(KeyCode.DownArrow) && Decimal.One < this.keyMoveRate){
                    MainCs.ClickedTag = MainCs.TagMoveRate0D;
                    this.shortCutKey = false;
                }
                if (Input.GetKey(KeyCode.UpArrow)){
                    MainCs.ClickedTag = MainCs.TagMoveRate0U;
                    this.shortCutKey = false;
                }

                // The copy is written only while the copy-paste button is visible. Each selected
                // path becomes one serialized line, and the file is overwritten on every copy.
                // shortCutKey is cleared even when nothing is written, so holding C does not retry
                // every frame.
                if (Input.GetKey(KeyCode.C))
                {
                    if (this.ButtonList[MainCs.TagCopyPaste].gameObject.activeSelf) {

                        StreamWriter sw = new StreamWriter(Application.persistentDataPath + "/" + copyFileName);
                        foreach (PathCS pathCs in this.layer.GetSelectedPath())
                        {
                            sw.WriteLine(this.layer.GetSerializeDataPath("0", pathCs));
                        }
                        sw.Close();
                        this.textA.text = "copy";
                    }
                    this.shortCutKey = false;
                }
                // Ctrl+V reads back whatever copyData.txt holds, including data from an earlier
                // session. Before anything is copied the file does not exist, and nothing happens.
                if (Input.GetKey(KeyCode.V) && File.Exists(Application.persistentDataPath + "/" + copyFileName))
                {
                    Debug.Log(Input.mousePosition.x);
                    if (this.IsTouchArea(Input.mousePosition.x))
                    {
                        Debug.Log("ペースト");
                    }
                    // The rest of the drawing is unselected first, so after pasting only the
                    // pasted paths are selected. Later moves then act on the pasted paths alone.
                    this.layer.UnSelectAllNode();
                    foreach (string line in File.ReadLines(Application.persistentDataPath + "/" + copyFileName))
                    {
                        this.layer.AddNodeFromText(line, Vector3.zero, null).SetAllNodeSelect(true);
                    }
                    if (this.IsTouchArea(Input.mousePosition.x))
                    {
                        //原点からのマウスの座標と図の中心との差を出力
                        // The screen point of the mouse is turned into a drawing position so it
                        // can be compared with node positions.
                        Vector3 vDiff = this.unprojectMousePosition(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
                        List<float> lxMin = new List<float>();
                        List<float> lxMax = new List<float>();
                        foreach (GameObject node in this.layer.GetAllSelectedPathNodes())
                        {
                            lxMin.Add(node.transform.position.x);
                            lxMax.Add(node.transform.position.y);
                        }
                        // The offset goes from the pasted selection's corner with the smallest x
                        // and largest y to the mouse. It has the same start-minus-target form that
                        // the drag code passes to MovePosition, so that corner lands under the
                        // mouse.
                        Vector3 tmp = new Vector3(lxMin.Min() - vDiff.x, lxMax.Max() - vDiff.y, 0);
                        this.MovePosition(tmp, true);
                    }
                    // The paste ends in rectangle select mode with the pasted paths selected. A
                    // single history entry covers the whole paste.
                    this.ChangeMode(EDIT_MODE.RECT_SELECT_MODE);
                    this.saveHistory();
                    this.shortCutKey = false;

                    this.textA.text = "paste";
                }

                // Shift changes Ctrl+S from saving locally to SaveStlFile. The "save" notice is
                // shown only when SaveLocal reports success.
                if (Input.GetKey(KeyCode.S))
                {
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        this.SaveStlFile();

                    }else{

                        if (this.SaveLocal()){
                            this.textA.text = "save";
                        }

                    }
                    this.shortCutKey = false;
                }
                if (Input.GetKey(KeyCode.L))
                {
                    // An empty string from LoadLocal means nothing was loaded, and then the board
                    // is left untouched.
                    string reStr = LoadLocal();
                    if (reStr != ""){
                        // The board is cleared before loading so loaded paths never mix with old
                        // ones. The camera is fitted to the result, and the history entry is saved
                        // last so it records the loaded drawing.
                        this.layer.InitBoard();
                        this.loadFromSaveFileData("OK!" + reStr);
                        this.MoveCameraShowAll();
                        this.ChangeDefaultMode();
                        this.saveHistory();

                        this.textA.text = "laod";
                    }
                    this.shortCutKey = false;
                }
            }else if (Input.GetKey(KeyCode.LeftShift)){

                // Shift+Left or Shift+Right grows the first selected group by one node. Left uses
                // the neighbour before the group's first node and Right the neighbour after its
                // last node. At an open path's end the neighbour is null and nothing changes.
                List<GameObject> selectedGroup = this.layer.GetFirstSelctedGroup();
                if (0 < selectedGroup.Count)
                {
                    PathCS pathCs = selectedGroup[0].GetComponent<NodeCS>().Path;
                    GameObject chNode = null;
                    if (Input.GetKey(KeyCode.LeftArrow)){
                        this.shortCutKey = false;
                        Debug.Log("LeftArrow");
                        GameObject firstNode = selectedGroup[0];
                        chNode = pathCs.GetPrevNode(firstNode);
                    }
                    if (Input.GetKey(KeyCode.RightArrow)){
                        this.shortCutKey = false;
                        Debug.Log("RightArrow");
                        GameObject lastNode = selectedGroup[selectedGroup.Count - 1];
                        chNode = pathCs.GetNextNode(lastNode);
                    }
                    if (chNode != null) {
                        chNode.GetComponent<NodeCS>().SetSelect( true );
                        this.Redraw();
                        this.SetButtonEnabled();
                    }
                }

            }else{

                // Delete removes selected segments while the segment-delete button is visible, and
                // removes the selected nodes otherwise.
                if (this.ButtonList[MainCs.TagSdel].gameObject.activeSelf) {
                    this.KeyInput(KeyCode.Delete, MainCs.TagSdel);
                }else{
                    this.KeyInput(KeyCode.Delete, MainCs.TagRemoveNodes);
                }
                // Escape clears the selection only in rectangle select mode.
                if (Input.GetKey(KeyCode.Escape) && this.editMode == EDIT_MODE.RECT_SELECT_MODE){
                    MainCs.ClickedTag = MainCs.TagSelectedCancel;
                }

                
                // The vectors point opposite to the key: Down is (0, 1) and Left is (+1, 0). This
                // is the same sign convention as the drag offset that MovePosition receives
                // further down.
                this.KeyInput(KeyCode.DownArrow, MainCs.TagMoveD);
                this.KeyInput(KeyCode.UpArrow, MainCs.TagMoveU);
                this.KeyInput(KeyCode.LeftArrow, MainCs.TagMoveL);
                this.KeyInput(KeyCode.RightArrow, MainCs.TagMoveR);
            }

        }
        
        
        if (!string.IsNullOrEmpty (ClickedTag))
        {
            // The tag is copied and the field cleared before the switch, so the command runs
            // exactly once even though many input paths write to ClickedTag.
            string ClickedTag = MainCs.ClickedTag;
            // Only the file-load case sets btnStateFix to false. That skips SetButtonEnabled at
            // the end, so the load-failure message set in that case stays on screen.
            bool btnStateFix = true;
            MainCs.ClickedTag = "";

            switch (ClickedTag)
            {
                //メイン 左１
                //ノード追加
                case MainCs.TagNodeAdd:
                    this.ChangeMode(EDIT_MODE.NODE_ADD_MODE);
                    break;
                //セグメント
                case MainCs.TagSegmentDraw:
                    this.ChangeMode(EDIT_MODE.SEGMENT_DRAW_MODE);
                    break;
                //直方体
                case MainCs.TagSquare:
                    this.ChangeMode(EDIT_MODE.SQUARE_MODE);
                    break;
                //メイン 右１
                //rect
                case MainCs.TagSelectRect:
                    // Rectangle select and path select also become defaultMode, which
                    // ChangeDefaultMode returns to after marquee zoom, squares, loads and opening
                    // or closing a path. Free select is only entered with ChangeMode and is never
                    // the default.
                    this.defaultMode = EDIT_MODE.RECT_SELECT_MODE;
                    this.ChangeDefaultMode();
                    break;
                //フリーパス
                case MainCs.TagSelectFree:
                    this.ChangeMode(EDIT_MODE.FREE_SELECT_MODE);
                    break;
                //線
                case MainCs.TagSelectPath:
                    this.defaultMode = EDIT_MODE.PATH_SELECT_MODE;
                    this.ChangeDefaultMode();
                    break;
                //メイン 左２
                //マーキーズーム
                case MainCs.TagMarqueeZoom:
                    this.ChangeMode(EDIT_MODE.MARQUEEZOOM_MODE);
                    break;
                //戻す
                case MainCs.TagUndo:
                    // Undo steps the history back by one and redo steps it forward by one. The
                    // history is filled by the saveHistory calls spread through this method.
                    this.UndoRedo(-1);
                    break;
                //やり直す
                case MainCs.TagRedo:
                    this.UndoRedo(1);
                    break;
                //メイン 右３
                //グリッド
                case MainCs.TagGridOnOff:
                    // Grid, snap and node display toggles are stored as "1" or "0" strings and
                    // saved at once, so they survive a restart.
                    this.gridOn = !this.gridOn;
                    PlayerPrefs.SetString(MainCs.PpfKey_GridOn, this.gridOn ? MainCs.OnState : MainCs.OffState);
                    PlayerPrefs.Save();
                    break;
                //スナップ
                case MainCs.TagSnapOnOff:
                    this.snapOn = !this.snapOn;
                    PlayerPrefs.SetString(MainCs.PpfKey_SnapOn, this.snapOn ? MainCs.OnState : MainCs.OffState);
                    PlayerPrefs.Save();
                    break;
                //ノードシーオンオフ
                case MainCs.TagNodeShowOnOff:
                    this.nodeShowOn = !this.nodeShowOn;
                    PlayerPrefs.SetString(MainCs.PpfKey_NodeShowOn, this.nodeShowOn ? MainCs.OnState : MainCs.OffState);
                    PlayerPrefs.Save();
                    break;
                // メイン 左３
                //グリッド長き削除
                case MainCs.TagGridPitchDown:
                    // GridPitchMoveRate2 is the decimal 1.0, so each press changes the grid pitch by
                    // exactly 1.0 with no float rounding.
                    this.SetGridPitchValue(gridPitch - GridPitchMoveRate2);
                    break;
                //グリッド長き増やす
                case MainCs.TagGridPitchUp:
                    this.SetGridPitchValue(gridPitch + GridPitchMoveRate2);
                    break;

                // 左4
                case MainCs.TagBezierCommit:
                    // A first selected group of exactly two nodes becomes one cubic Bézier, keyed
                    // on its second node. Any other group size goes to CreateB3 as a whole.
                    if (this.layer.GetFirstSelctedGroup().Count == 2) {
                        this.layer.CreateBezier(this.layer.GetFirstSelctedGroup()[1]);
                    } else {
                        this.layer.CreateB3(this.layer.GetFirstSelctedGroup());
                    }
                    this.saveHistory();
                    break;
                //２次曲線
                case MainCs.TagBezier2Commit:
                    this.layer.CreateB2(this.layer.GetFirstSelctedGroup());
                    this.saveHistory();
                    break;
                //２次曲線からノードに
                case MainCs.TagB2N:
                {
                    //選択済みの曲線を取得
                    List<GameObject> groupedNodes = this.layer.GetFirstSelctedGroup();
                    //nodes[1] or nodes[N] ベジェ制御点でベジェに含まれるノードを取得
                    PathCS path = groupedNodes[1].GetComponent<NodeCS>().Path;
                    //曲線をハンドル制御で描いた場合と同じ点列の取得
                    List<Vector3> bezierPoses = path.bezierList[groupedNodes[1]].bezierCs.GetBezierLines(0.75f);
                    // The curve is sampled at 0.75 from bezierList before SetStraight runs, and
                    // those points are then inserted into the straight segment in place of the
                    // curve.
                    this.SetStraight();
                
                    // The first and last samples are skipped because they match the segment's two
                    // existing nodes. Each point is inserted before the same end node, so samples
                    // p0..p4 give begin, p1, p2, p3, end, in sample order. All inserted nodes are
                    // selected.
                    for (int idx = 1; idx < bezierPoses.Count - 1; idx++){
                        path.InsertNode(groupedNodes[1], bezierPoses[idx]).GetComponent<NodeCS>().SetSelect(true);
                    }
				    this.saveHistory();
                    break;
                }
                //円弧ベジェ補正
                case MainCs.TagArcBezierCorrect:

                    // One selected node is taken as part of a handle pair, and the anchors of its
                    // two handle nodes become begin and end. Two selected nodes are ordered with
                    // GetBezierBackNode, which picks the end node, and the other becomes begin.
                    PathCS pathArcBezier = null;
                    GameObject nodeArcBezierBegin = null;
                    GameObject nodeArcBezierEnd = null;
                    List<GameObject> allSelectedNodes = this.layer.GetAllSelectedNodes();
                    if (allSelectedNodes.Count == 1){
                        PathCS wpath = allSelectedNodes[0].GetComponent<NodeCS>().Path;
                        nodeArcBezierBegin = wpath.GetAnchor(wpath.Nodes[0]);
                        nodeArcBezierEnd = wpath.GetAnchor(wpath.Nodes[1]);
                        pathArcBezier = nodeArcBezierBegin.GetComponent<NodeCS>().Path;
                    }else{
                        pathArcBezier = allSelectedNodes[0].GetComponent<NodeCS>().Path;
                        nodeArcBezierEnd = pathArcBezier.GetBezierBackNode(allSelectedNodes[0], allSelectedNodes[1]);
                        nodeArcBezierBegin = ( nodeArcBezierEnd == allSelectedNodes[1] ? allSelectedNodes[0] : allSelectedNodes[1] );
                    }
                    pathArcBezier.RemoveB2(nodeArcBezierBegin);
                    pathArcBezier.RemoveB2(nodeArcBezierEnd);

                    // The begin-to-end direction and distance fix both handle placements below.
                    float dirBE = ComCs.GetDirection(nodeArcBezierBegin, nodeArcBezierEnd);

                    float distBE = ComCs.GetDistance(nodeArcBezierBegin, nodeArcBezierEnd);

                    PathCS handle = pathArcBezier.GetHandle(nodeArcBezierEnd);
                    GameObject handle0 = handle.Nodes[0];
                    GameObject handle1 = handle.Nodes[1];

                    float lrSignBE = 0;
                    // The handle that lies farther from the begin-end line, i.e. the one with the
                    // larger absolute GetLR value, decides which side the corrected curve bulges
                    // to. A value of exactly zero counts as -1.
                    float lrHandle0 = ComCs.GetLR(nodeArcBezierBegin.transform.position, handle0.transform.position, nodeArcBezierEnd.transform.position);
                    float lrHandle1 = ComCs.GetLR(nodeArcBezierBegin.transform.position, handle1.transform.position, nodeArcBezierEnd.transform.position);
                    if (Mathf.Abs(lrHandle0) < Mathf.Abs(lrHandle1)){
                        lrSignBE = lrHandle1;
                    } else {
                        lrSignBE = lrHandle0;
                    }
                    if (0 < lrSignBE){
                        lrSignBE = 1;
                    } else { 
                        lrSignBE = -1;
                    }

					// The handles are turned from the begin-to-end direction by π/4 at begin and
					// by 3π/4 at end, both to the chosen side.
					float dirHandle0 = ComCs.GetRadianAdd(dirBE, (2.0f * Mathf.PI) / 8.0f * lrSignBE);
					float dirHandle1 = ComCs.GetRadianAdd(dirBE, (2.0f * Mathf.PI) / 8.0f * 3 * lrSignBE);

					// For a begin-to-end length of 2, distHandle is 2 / 1.41421 * 0.5522847 ≈
					// 0.781. Both handles are placed that far from their own anchor.
					float distHandle = distBE / Mathf.Sqrt(2) * (0.5522847f);

                    handle0.transform.position = ComCs.GetPosition(nodeArcBezierBegin, distHandle, dirHandle0);
					handle1.transform.position = ComCs.GetPosition(nodeArcBezierEnd, distHandle, dirHandle1);
                    
                    this.saveHistory();
                    break;

                //直線化
                case MainCs.TagStraightCommit:
                    this.SetStraight();
                    this.saveHistory();
                    break;

                //スプライト
                case MainCs.TagDialogSprite:
                    // The size slider is reset to 100 before the sprite panel opens. dialogEnable
                    // stops drawing input until the panel is committed or hidden.
                    this.sliderSpriteSize.value = 100;

                    this.bgSprite.gameObject.SetActive(true);
                    this.dialogEnable = true;
                    this.SetPanelMode(Panel_TL2, Panel_TR5);
                    break;
                case MainCs.TagSpriteLoad:
                    WindowsFileIO wfileIO = new WindowsFileIO();
                    byte[] bytearray = wfileIO.GetImageData();
                    // A null byte array means no image was chosen, and then the current sprite and
                    // slider stay as they are.
                    if (bytearray == null){
                        break;
                    }
                    this.sliderSpriteSize.value = 100;

                    // The 0 by 0 texture is only a container. ImageConversion.LoadImage resizes it
                    // to the decoded image.
                    Texture2D texture2D = new Texture2D(0, 0, TextureFormat.RGBA32, false);
                    ImageConversion.LoadImage(texture2D, bytearray);
                    this.ShowSprite(texture2D);
                break;
                case MainCs.TagSpriteCommit:
                    // The current resize value becomes the new base size, so the next time the
                    // dialog opens the slider's 100 means the committed size.
                    this.spriteInitSize = this.spriteResize;
                    this.SetNormalMode();
                    break;
                case MainCs.TagSpriteHide:
                    // Hiding deactivates the sprite object and keeps its texture.
                    this.bgSprite.gameObject.SetActive(false);
                    this.SetNormalMode();
                    break;


                //コピーペースト
                case MainCs.TagCopyPaste:
                    
                    // Commit stays disabled when the dialog opens, and nothing in this method
                    // enables it again.
                    this.SetEnabled(MainCs.TagCopyPasteCommit, false);
                    // The offset history restarts with the single zero offset, which stands for
                    // the untouched original selection.
                    this.copyPasteHistory.Clear();
                    this.copyPasteCurrent = Vector2.zero;
                    this.copyPasteHistory.Add(this.copyPasteCurrent);

                    this.copyPastePaths.Clear();

                    // Direction buttons are enabled only when one more copy of the selection fits
                    // under NodeLimit. For example, with 20 free node slots, 25 selected nodes
                    // disable all four directions, while 20 selected still enable them.
                    int selectedCount = this.layer.GetAllSelectedNodes().Count;
                    int vacantCount = NodeLimit - this.layer.NodeCount; 
                    Debug.Log(vacantCount);
                    Debug.Log(selectedCount);
                    if (selectedCount <= vacantCount){
                        this.SetEnabled(MainCs.TagCopyPasteUp, true);
                        this.SetEnabled(MainCs.TagCopyPasteDown, true);
                        this.SetEnabled(MainCs.TagCopyPasteLeft, true);
                        this.SetEnabled(MainCs.TagCopyPasteRight, true);
                    }else{
                        this.SetEnabled(MainCs.TagCopyPasteUp, false);
                        this.SetEnabled(MainCs.TagCopyPasteDown, false);
                        this.SetEnabled(MainCs.TagCopyPasteLeft, false);
                        this.SetEnabled(MainCs.TagCopyPasteRight, false);
                    }
                    // The spacing steps are 1.0 and 0.1 (decimals with one decimal place) and keyMoveMin.
                    // They stay available even when no copy would fit.
                    this.SetEnabled(MainCs.TagCopyPasteRate1U, true);
                    this.SetEnabled(MainCs.TagCopyPasteRate1D, true);
                    this.SetEnabled(MainCs.TagCopyPasteRate2U, true);
                    this.SetEnabled(MainCs.TagCopyPasteRate2D, true);
                    this.SetEnabled(MainCs.TagCopyPasteRate3U, true);
                    this.SetEnabled(MainCs.TagCopyPasteRate3D, true);

                    this.dialogEnable = true;
                    this.SetPanelMode(Panel_TL6, Panel_TR2);

                    // The selected paths are serialized once when the dialog opens. Copies are
                    // made from this snapshot and not from the live selection.
                    this.pasteLines.Clear();
                    foreach (PathCS pathCs in this.layer.GetSelectedPath())
                    {
                        this.pasteLines.Add(this.layer.GetSerializeDataPath("0", pathCs));
                    }
                break;
                case MainCs.TagCopyPasteCancel:
                    // Cancel removes every path listed in copyPastePaths, i.e. the copies made in
                    // this dialog, without touching history. The originals stay.
                    foreach (List<PathCS> paths in this.copyPastePaths)
                    {
                        foreach (PathCS pathCs in paths)
                        {
                            layer.RemovePath(pathCs);
                        }
                    }

                    this.SetNormalMode();
                    break;
                case MainCs.TagCopyPasteCommit:

                    // Commit saves one history entry for all copies made while the dialog was
                    // open.
                    this.saveHistory();
                    this.SetNormalMode();
                    break;

                case MainCs.TagCopyPasteUp:
                    this.CopyPastePath(new Vector2(0,1));
                    break;
                case MainCs.TagCopyPasteDown:
                    this.CopyPastePath(new Vector2(0,-1));
                    break;

                case MainCs.TagCopyPasteLeft:
                    this.CopyPastePath(new Vector2(-1,0));
                    break;
                case MainCs.TagCopyPasteRight:
                    this.CopyPastePath(new Vector2(1,0));
                    break;

                case MainCs.TagCopyPasteRate1U:
                    this.SetCopyPasteRateValue(copyPasteRate + 1.0m);
                    break;
                case MainCs.TagCopyPasteRate1D:
                    this.SetCopyPasteRateValue(copyPasteRate - 1.0m);
                    break;
                case MainCs.TagCopyPasteRate2U:
                    this.SetCopyPasteRateValue(copyPasteRate + 0.1m);
                    break;
                case MainCs.TagCopyPasteRate2D:
                    this.SetCopyPasteRateValue(copyPasteRate - 0.1m);
                    break;
                case MainCs.TagCopyPasteRate3U:
                    this.SetCopyPasteRateValue(copyPasteRate + keyMoveMin);
                    break;
                case MainCs.TagCopyPasteRate3D:
                    this.SetCopyPasteRateValue(copyPasteRate - keyMoveMin);
                    break;

                //編集面
                case MainCs.TagDialogResize:
                    // The sliders are reset to 100 percent while toggleResize is disabled, and the
                    // edit rectangle is drawn from the current selection.
                    this.SetEnabled(MainCs.TagResizeCommit, false);

                    this.toggleResize.enabled = false;
                    this.sliderHorizontal.value = 100;
                    this.sliderVertical.value = 100;
                    this.toggleResize.enabled = true;
                    this.DrawEditRect();

                    // The radius of each selected corner node that has an arc with an enabled
                    // radius is recorded, so cancel can rebuild those arcs after putting the nodes
                    // back.
                    this.editNodeRadiusList.Clear();
                    foreach (KeyValuePair<GameObject, Vector3> kvp in this.editNodePositionList)
                    {
                        GameObject node = kvp.Key;
                        PathCS path = node.GetComponent<NodeCS>().Path;
                        if (path.IsCorner(node) && path.arcList.ContainsKey(node))
                        {
                            if (path.arcList[node].enabledR)
                            {
                                this.editNodeRadiusList.Add(node, path.arcList[node].radius);
                            }
                        }
                    }

                    this.SetPanelMode(Panel_TL2, Panel_TR4);
                    break;
                case MainCs.TagResizeCancel:

                    // Cancel puts every node back at its recorded position and reselects it. For
                    // arc corners it removes the arc and adds it again with the saved radius, so
                    // the arc fits the restored corner.
                    foreach (KeyValuePair<GameObject, Vector3> kvp in this.editNodePositionList)
                    {
                        GameObject node = kvp.Key;
                        PathCS path = node.GetComponent<NodeCS>().Path;
						node.transform.position = ComCs.CloneVector(kvp.Value);
                        node.GetComponent<NodeCS>().SetSelect(true);
                        if (path.IsCorner(node) && path.IsArcNode(node))
                        {
                            
                            path.RemoveArc(node);
                            path.AddArc(node, this.editNodeRadiusList[node]);
                        }

                    }

                    this.SetNormalMode();

                    break;
                case MainCs.TagResizeCommit:

                    // SetNormalMode runs before saveHistory, so the saved state is the one after
                    // the dialog has closed.
                    this.SetNormalMode();
                    this.saveHistory();

                    break;
                case MainCs.TagDialogRotate:
                    this.SetEnabled(MainCs.TagRotateCommit, false);
                    this.DrawEditRect();
                    // The level button is enabled only when the current angle is not a multiple of
                    // π/2 within 0.0001. At 0.3 rad the remainder is 0.3, so it is enabled; at π
                    // the remainder is about 0, so it is disabled.
                    this.SetEnabled(MainCs.TagHorizontal, 0.0001f < Mathf.Abs(this.horizontalRadian % (Mathf.PI / 2)));
                    this.SetRotateRateEnabled();

                    // The angle is shown in degrees with three decimals: 0.3 rad gives 0.3 / π *
                    // 180 = 17.1887, shown as "17.189°".
                    this.textHorizontalRotate.text = " ― " + (this.horizontalRadian / Mathf.PI * 180f).ToString("0.000") + "°";
                    // turnInversion starts false each time the dialog opens. Commit checks it to
                    // decide whether node order must be reversed.
                    this.turnInversion = false;
                    this.SetPanelMode(Panel_TL2, Panel_TR3);
                    break;
                case MainCs.TagHorizontal:
                    this.RotateRadian( - this.horizontalRadian);
                    break;
                case MainCs.TagRotateTurnLR:
                    this.EditTurnInversion(true);
                   break;
                case MainCs.TagRotateTurnTB:
                    this.EditTurnInversion(false);
                    break;
                case MainCs.TagRotateL90:
                    this.EditRotateAngle(90f);
                    break;
                case MainCs.TagRotateR90:
                    this.EditRotateAngle(-90f);
                    break;

                case MainCs.TagRotateLeft:
                    this.EditRotateAngle((float)this.rotateAngle);
                    break;
                case MainCs.TagRotateRight:
                    this.EditRotateAngle(-(float)this.rotateAngle);
                    break;

                // The rotate step buttons change the step by 10.0, 1.0 or 0.1 (rotateRate1,
                // rotateRate2 and rotateRate3).
                case MainCs.TagRotateRate1U:
                    this.SetRotateRateValue(this.rotateAngle + rotateRate1);
                    break;
                case MainCs.TagRotateRate1D:
                    this.SetRotateRateValue(this.rotateAngle - rotateRate1);
                    break;

                case MainCs.TagRotateRate2U:
                    this.SetRotateRateValue(this.rotateAngle + rotateRate2);
                    break;
                case MainCs.TagRotateRate2D:
                    this.SetRotateRateValue(this.rotateAngle - rotateRate2);
                    break;

                case MainCs.TagRotateRate3U:
                    this.SetRotateRateValue(this.rotateAngle + rotateRate3);
                    break;
                case MainCs.TagRotateRate3D:
                    this.SetRotateRateValue(this.rotateAngle - rotateRate3);
                    break;

                case MainCs.TagRotateCancel:


					foreach (KeyValuePair<GameObject, Vector3> kvp in this.editNodePositionList)
					{
						GameObject node = kvp.Key;
						node.transform.position = ComCs.CloneVector(kvp.Value);
					}
					this.SetNormalMode();

					break;
                case MainCs.TagRotateCommit:

					// When turnInversion is set at commit, every selected path has its node list
					// reversed.
					if (this.turnInversion)
					{
						foreach (PathCS pathCs in this.layer.GetSelectedPath())
						{
							pathCs.ReverseNodeList();
						}
					}


                    this.SetNormalMode();
                    this.saveHistory();

                    break;
                case MainCs.TagAddArcNode:
                {
                    // Needs exactly one selected node with nodes on both sides; the prev and next
                    // neighbours are used without a null check.
                    GameObject onlyNode = this.layer.GetOnlyOneSelectedNode();
                    PathCS path2 = onlyNode.GetComponent<NodeCS>().Path;
                    List<GameObject> arcGroups = new List<GameObject>();
                

                    GameObject beginNode = path2.GetPrevNode(onlyNode);
                    GameObject endNode = path2.GetNextNode(onlyNode);
                    arcGroups.Add(onlyNode);
                    // The radius is first stored on the selected node through SetSelectedNodesR,
                    // and ArcLineCs is then built from the node with that same radius.
                    this.SetSelectedNodesR((float)this.arcRadius);

                    ArcLineCs arcLineCs = new ArcLineCs(onlyNode, (float)this.arcRadius);
                    arcLineCs.SetArcBeginEnd();
                    // A tangent point that does not already match the neighbour gets a new node.
                    // Begin is inserted before the corner and end before the next node, giving
                    // prev, begin, corner, end, next.
                    if (!ComCs.IsApproximately(beginNode.transform.position, arcLineCs.Begin))
                    {
                        arcGroups.Add(path2.InsertNode(onlyNode, arcLineCs.Begin));
                    }
                    if (!ComCs.IsApproximately(endNode.transform.position, arcLineCs.End))
                    {
                        arcGroups.Add(path2.InsertNode(endNode, arcLineCs.End));
                    }
                    // The corner and any inserted tangent nodes end up selected, and the radius
                    // used is saved as the default for next time.
                    foreach(GameObject arcNode in arcGroups)
                    {
                        path2.SelectNode(arcNode);
                    }
                    PlayerPrefs.SetString(MainCs.PpfKey_Radius, this.arcRadius.ToString());
                    PlayerPrefs.Save();
                    this.SetNormalMode();

                    this.saveHistory();
                    break;
                }

                case MainCs.TagDialogArc:
                    this.dialogEnable = true;
                    // Selected corner nodes are grouped into runs of consecutive nodes per path.
                    // Any node that is unselected or not a corner ends the current run, and the
                    // next qualifying node starts a new group.
                    List<List<GameObject>> arcGroupsList = new List<List<GameObject>>();
                    List<GameObject> arcGroups3 = null;
                    foreach (PathCS path in this.layer.Paths)
                    {
                        bool b = true;
                        foreach (GameObject node in path.Nodes)
                        {
                            if (node.GetComponent<NodeCS>().IsSelected && path.IsCorner(node))
                            {
                                if (b)
                                {
                                    b = false;
                                    arcGroups3 = new List<GameObject>();
                                    arcGroupsList.Add(arcGroups3);
                                }
                                arcGroups3.Add(node);
                            }else{
                                b = true;
                            }
                        }
                    }
                    // GetMaxR gives the allowed radius limits for each selected corner. The
                    // smallest over all of them becomes the dialog's maximum. With no selected
                    // corner the list is empty and Min throws.
                    List<float> maxRList = new List<float>();
                    foreach (List<GameObject> nodes in arcGroupsList)
                    {
                        foreach (GameObject node in nodes){
                            if (node.GetComponent<NodeCS>().IsSelected)
                            {
                                maxRList.AddRange(this.GetMaxR(node));
                            }
                        }
                    }
                    float fMaxValue = maxRList.Min();
                    //円弧半径ステップ０．００１

                    //０．００１以下の半径は＝０．００１となる
                    fMaxValue = ComCs.GetRoundR(fMaxValue);
                    
                    // The maximum is cut to two decimals through its text form, e.g. 12.3456
                    // becomes "12.35" and then 12.35m.
                    this.maxArcValue = Convert.ToDecimal(fMaxValue.ToString("0.00"));
                    // A maximum above 100000 turns off every arc button and clears both labels, so
                    // no radius can be applied from this dialog.
                    if (100000 < this.maxArcValue)
                    {
                        this.SetEnabled(TagArcCommit, false);
                        this.SetEnabled(TagAddArcNode, false);
                        this.SetEnabled(TagArc1U, false);
                        this.SetEnabled(TagArc1D, false);
                        this.SetEnabled(TagArc2U, false);
                        this.SetEnabled(TagArc2D, false);
                        this.SetEnabled(TagArc3U, false);
                        this.SetEnabled(TagArc3D, false);
                        this.textArc.text = "";
                        this.textArcMax.text = "";
                    }else{

						// The maximum is capped at 999.
						if (999 < this.maxArcValue) { this.maxArcValue = 999; }
						//半径を選択済みから取得
						if (arcGroupsList.Count == 1 && arcGroupsList[0].Count == 1){
                            // When exactly one corner is selected and it already has an enabled
                            // radius, the dialog starts from that radius instead of the last saved
                            // one.
                            GameObject node = arcGroupsList[0][0];
                            PathCS path = node.GetComponent<NodeCS>().Path;
                            if (path.IsArcNode(node) && path.GetArc(arcGroupsList[0][0]).enabledR){
                                this.arcRadius = Convert.ToDecimal(path.GetArc(arcGroupsList[0][0]).radius);
                            }
                        }
						
						// The ±1.00 buttons (arcRRate1) are enabled only when the
						// maximum is above 1.00. The ±0.10 and ±0.01 buttons are always enabled.
						this.textArcMax.text = " (MAX : " + this.maxArcValue.ToString("0.00") + ")";
                        this.SetArcValue(this.arcRadius);
                        this.SetEnabled(TagArc1U, arcRRate1 < this.maxArcValue );
                        this.SetEnabled(TagArc1D, arcRRate1 < this.maxArcValue );
                        this.SetEnabled(TagArcCommit, true );
                        this.SetEnabled(TagArc2U, true );
                        this.SetEnabled(TagArc2D, true );
                        this.SetEnabled(TagArc3U, true );
                        this.SetEnabled(TagArc3D, true );
                        SetAddArcNodeEnabled();
                    }

                    this.SetPanelMode(Panel_TL4, Panel_TR2);

                    break;
                case MainCs.TagArcCancel:
                    this.SetNormalMode();
                    break;
                case MainCs.TagArc1U:
                    this.SetArcValue(arcRadius + arcRRate1);
                    break;
                case MainCs.TagArc1D:
                    this.SetArcValue(arcRadius - arcRRate1);
                    break;
                case MainCs.TagArc2U:
                    this.SetArcValue(arcRadius + arcRRate2);
                    break;
                case MainCs.TagArc2D:
                    this.SetArcValue(arcRadius - arcRRate2);
                    break;
                case MainCs.TagArc3U:
                    this.SetArcValue(arcRadius + arcRRate3);
                    break;
                case MainCs.TagArc3D:
                    this.SetArcValue(arcRadius - arcRRate3);
                    break;
                case MainCs.TagArcCommit:
                    
                    // The radius is written to the selected nodes and saved as the default radius
                    // before history is recorded.
                    SetSelectedNodesR((float)arcRadius);

                    PlayerPrefs.SetString(MainCs.PpfKey_Radius, this.arcRadius.ToString());
                    PlayerPrefs.Save();
                    this.SetNormalMode();

                    this.saveHistory();
                    break;
                case MainCs.TagFhb:
                {
                    // popFlg records whether the fit produced at least one curve. Only then is the
                    // original selection replaced.
                    bool popFlg = false;
                    List<GameObject> groupedNodes = this.layer.GetFirstSelctedGroup();
                    PathCS path = groupedNodes[0].GetComponent<NodeCS>().Path;
                    // This counts the path's nodes outside the selected group. For a closed path
                    // of 6 nodes with 5 selected it is 1, and for a fully selected path it is 0.
                    int outsidePointCount = path.Nodes.Count - groupedNodes.Count;

                    this.layer.PathAddColor = path.StrokeColor;
                    Vector3 v3OutsidePoint = Vector3.zero;
                    Color outColor = this.layer.PathAddColor;

                    // In a closed path with exactly one node left outside, that node's position is
                    // saved so it can be added again to the new path.
                    if (outsidePointCount == 1 && path.Closed){
                        foreach (GameObject node in path.Nodes){
                            if (! path.IsSelectedNode(node)){
                                v3OutsidePoint = ComCs.CloneVector(node);
                                break;
                            }
                        }
                    }
                    // The first and last selected positions are saved because the new path's ends
                    // are later found again by these positions with GetEdgeNode.
                    Vector3 firstV = ComCs.CloneVector(groupedNodes[0]);
                    Vector3 lastV = ComCs.CloneVector(groupedNodes[groupedNodes.Count - 1]);
                    List<Vector2> fhbTemplate = new List<Vector2>();

                    for (int i = 0; i < groupedNodes.Count; i++){
                        fhbTemplate.Add(ComCs.CloneVector3To2(groupedNodes[i].transform.position));
                    }

                    // When a closed path is fully selected, its first point is added again at the
                    // end so the fitted outline closes the loop.
                    if (path.Closed && outsidePointCount == 0)
                    {
                        fhbTemplate.Add(ComCs.CloneVector3To2(groupedNodes[0].transform.position));
                    }
                    this.layer.UnSelectAllNode();
                    

                    // The selected positions are fed in order into one FhbArc, which
                    // FreeHandBezier then splits into the pieces in classResult.
                    FhbArc gsFhbTemplate = new FhbArc(fhbTemplate[0], false, false);
                    for (int i = 1; i < fhbTemplate.Count; i++){
                        gsFhbTemplate.AddPosition(fhbTemplate[i]);
                    }
                    FreeHandBezier gsFreeHandBezier = new FreeHandBezier(gsFhbTemplate, 1, 110, path.Closed);

                    PathCS gsanotherSvgPath = this.layer.AddPath();
                    // The new path starts at the first selected position. Each piece then adds its
                    // points after the first one, and a curved piece adds only its last point.
                    gsanotherSvgPath.AddPathNode(groupedNodes[0].transform.position);
                    for (int i = 0; i < gsFreeHandBezier.classResult.Count; i++){
                        FhbArc fhbArc = gsFreeHandBezier.classResult[i];
                        if (fhbArc.GetLineType() == FhbArc.LINE_TYPE.LEFT || fhbArc.GetLineType() == FhbArc.LINE_TYPE.RIGHT){
                            // A LEFT or RIGHT piece with at least four points becomes one node at
                            // its last point plus a Bézier whose two handle nodes are placed at
                            // the fitted handle positions.
                            if (4 <= fhbArc.GetCount()){
                                popFlg = true;
                                GameObject node = gsanotherSvgPath.AddPathNode(ComCs.CloneVector2To3(fhbArc.GetV2(-1)));
                                Vector3[] handlePositions = fhbArc.GetHandlePositions();
                                PathCS twoNode = gsanotherSvgPath.AddBezier(node);
                                twoNode.Nodes[0].transform.position = handlePositions[0];
                                twoNode.Nodes[1].transform.position = handlePositions[1];
                                continue;
                            }
                        }
                        for (int j = 1; j < fhbArc.GetCount(); j++){
                            gsanotherSvgPath.AddPathNode(ComCs.CloneVector2To3(fhbArc.GetV2(j)));
                        }
                    }
                    this.layer.RenameNode();


                    // When no piece became a curve, the source path is left unchanged, and the new
                    // path made of straight pieces stays in the drawing as it is.
                    if (popFlg)
                    {
                        // The selected segments are straightened before any nodes are removed.
                        path.SetStraightSegments(groupedNodes);
                        
						// When the whole path was selected, the new path replaces it completely.
						if (outsidePointCount == 0)
						{
							layer.RemovePath(path);
						}
						else
                        {
                            // The neighbours just outside the group are found before the selected
                            // nodes are removed, since they are the joining points afterwards.
                            GameObject prevNode = path.GetPrevNode(groupedNodes[0]);
                            GameObject nextNode = path.GetNextNode(groupedNodes[groupedNodes.Count - 1]);

                            if (path.Closed){
                                //閉じている新規パスは
                                if (outsidePointCount == 1){
                                    layer.RemovePath(path);
									AddFhbNode(gsanotherSvgPath.Nodes[0], v3OutsidePoint);
									gsanotherSvgPath.Commit(true);
                                }else{
    								// With several outside nodes, the selected nodes are removed.
    								// If the path is still closed, the segment between the outside
    								// neighbours is cut and its first returned node is joined to
    								// the new path's start. Otherwise prev is joined to the new
    								// path's end found at firstV.
    								foreach (GameObject node in groupedNodes)
    								{
    									path.RemoveNode(node);
    								}
    								if (path.Closed) {
    									GameObject[] cutEnds = DeleteSegment(prevNode, nextNode);
    									path = AddSegment(cutEnds[0], gsanotherSvgPath.Nodes[0])[0].GetComponent<NodeCS>().Path;

    								path.Commit(true);
    								}
    								else {
    									AddSegment(prevNode, gsanotherSvgPath.GetEdgeNode(firstV));
    									path.Commit(true);
    								}
                                }

                            }else{
                                // For an open path, a side counts only if its neighbour exists and
                                // is outside the group. That side is "isbegin" or "isend" when the
                                // neighbour is the path's end or its other neighbour is also
                                // selected, i.e. removing the group would leave it alone on that
                                // side.
                                bool prevNodeExists = false;
                                if (prevNode != null && groupedNodes.IndexOf(prevNode) == -1) { prevNodeExists = true; }
                                bool nextNodeExists = false;
                                if (nextNode != null && groupedNodes.IndexOf(nextNode) == -1) { nextNodeExists = true; }
                                bool prevNodeIsbegin = false;
                                bool nextNodeIsend = false;
                                Vector3 bv3 = Vector3.zero;
                                Vector3 ev3 = Vector3.zero;

                                //今から削除する範囲内にノードが収まっているかをチェック
                                
                                if (prevNodeExists){
                                    // Example: in A B C D E with C and D selected, prev B has
                                    // neighbour A outside the group, so that side is not begin.
                                    // Next E has no next node, so nextNodeIsend becomes true and
                                    // E's position is saved.
                                    GameObject wprevNode = path.GetPrevNode(prevNode);
                                    if (wprevNode == null){
                                        prevNodeIsbegin = true;
                                    } else {
                                        if (groupedNodes.IndexOf(wprevNode) != -1){
                                            prevNodeIsbegin = true;
                                        }
                                    }
                                    if (prevNodeIsbegin){
                                        bv3 = ComCs.CloneVector(prevNode);
                                    }
                                }
                                if (nextNodeExists){
                                    GameObject wnextNode = path.GetNextNode(nextNode);
                                    if (wnextNode == null){
                                        nextNodeIsend = true;
                                    } else {
                                        if (groupedNodes.IndexOf(wnextNode) != -1){
                                            nextNodeIsend = true;
                                        }
                                    }
                                    if (nextNodeIsend){
                                        ev3 = ComCs.CloneVector(nextNode);
                                    }
                                }
                                // Only the selected nodes are removed here. Lone leftover
                                // neighbours are handled below by position, because after removal
                                // their node objects may no longer be usable as before.
                                foreach (GameObject node in groupedNodes)
                                {
                                    path.RemoveNode(node);
                                }
                                // When both sides keep more than one node, the link between them
                                // is cut and the new path is spliced in: first returned node to
                                // the new path's start, then the new end (looked up by position on
                                // the merged path2) to the second returned node.
                                if (prevNodeExists && nextNodeExists && ! prevNodeIsbegin && ! nextNodeIsend){
                                    GameObject[] cutEnds = DeleteSegment(prevNode, nextNode);

                                    Vector3 endV = ComCs.CloneVector(gsanotherSvgPath.Nodes[gsanotherSvgPath.Nodes.Count - 1]);
                                    PathCS path2 = AddSegment(cutEnds[0], gsanotherSvgPath.Nodes[0])[0].GetComponent<NodeCS>().Path;
                                    AddSegment(path2.GetEdgeNode(endV), cutEnds[1]);
                                    
                                } else {
                                    // Lone leftover nodes are removed from the source and added to
                                    // the new path's matching end with AddFhbNode, so they are not
                                    // left as single-node paths. With both sides lone, the whole
                                    // source path is removed.
                                    if (prevNodeIsbegin && nextNodeIsend){
                                        layer.RemovePath(path);
                                    } else if (prevNodeIsbegin){
                                        path.RemoveNode(path.GetEdgeNode(bv3));
                                    } else if (nextNodeIsend){
                                        path.RemoveNode(path.GetEdgeNode(ev3));
                                    }
                                    if (prevNodeIsbegin){
                                        AddFhbNode(gsanotherSvgPath.GetEdgeNode(firstV), bv3);
                                    }
                                    if (nextNodeIsend){
                                        AddFhbNode(gsanotherSvgPath.GetEdgeNode(lastV), ev3);
                                    }									
                                    // At most one more join is made. The prev side is joined when
                                    // it keeps more than one node, and otherwise the next side is.
                                    if (! prevNodeIsbegin || ! nextNodeIsend){
                                        if (prevNodeExists && ! prevNodeIsbegin){
                                            AddSegment(prevNode, gsanotherSvgPath.GetEdgeNode(firstV));
                                        } else if (nextNodeExists && ! nextNodeIsend){
                                            AddSegment(gsanotherSvgPath.GetEdgeNode(lastV), nextNode);
                                        }
                                    }
                                    
                                }
                            }
                            this.saveHistory();
                        }
                    }
                    this.layer.PathAddColor = outColor;
                    this.saveHistory();
                }
                    break;
                case MainCs.TagColorChange1:
                case MainCs.TagColorChange2:
                    // Clicking either colour button passes the other one's tag, then switches to
                    // node add mode and saves the chosen button.
                    this.ChangeColorPalette(ClickedTag.Equals(MainCs.TagColorChange1) ? MainCs.TagColorChange2 : MainCs.TagColorChange1);
                    this.ChangeMode(EDIT_MODE.NODE_ADD_MODE);

                    PlayerPrefs.SetString(MainCs.PpfKey_selectedColor, this.colorSelectedButton);
                    PlayerPrefs.Save();
                    break;
                case MainCs.TagColorDialog:
                    // A palette button is disabled when any selected path already uses that
                    // colour. When the selection holds both colours, both flags are cleared and
                    // both buttons stay enabled.
                    bool canChange1 = false;
                    bool canChange2 = false;
                    foreach (PathCS path in this.layer.GetSelectedPath())
                    {
                        if(path.StrokeColor.Equals(ComCs.colors[ComCs.COLORS.Pallette1])){
                            canChange1 = true;
                        }
                        if (path.StrokeColor.Equals(ComCs.colors[ComCs.COLORS.Pallette2])){
                            canChange2 = true;
                        }
                        if (canChange1 && canChange2){
                            canChange1 = false;
                            canChange2 = false;
                            break;
                        }
                    }
                    this.SetEnabled(TagColorPalette1, !canChange1 );
                    this.SetEnabled(TagColorPalette2, !canChange2 );

                    this.ShowDialog(canvasOption4);
                    break;
                case MainCs.TagColorPalette1:
                case MainCs.TagColorPalette2:
                    // History is saved only when SetPathColor reports a change. The dialog closes
                    // either way.
                    if (this.SetPathColor(ClickedTag)){
                        this.saveHistory();
                    }
                    this.HideAllDialog();
                    break;
                case MainCs.TagColorCancel:
                    this.HideAllDialog();
                    break;
                // At 10 or more the move rate rises by 10.0, below 10 by 1. So 9 goes to 10 and 10
                // goes to 20.
                case MainCs.TagMoveRate0U:
                    if( keyMoveMoveRate0 <= this.keyMoveRate ){
                        SetMoveRateValue(this.keyMoveRate + keyMoveMoveRate0);
                    }else{
                        SetMoveRateValue(this.keyMoveRate + Decimal.One);
                    }
                break;
                case MainCs.TagMoveRate0D:
                    // Down uses a strict comparison, so 20 falls to 10 and 10 falls to 9. Up and
                    // down therefore undo each other at the 10 boundary.
                    if(keyMoveMoveRate0 < this.keyMoveRate){
                        SetMoveRateValue(this.keyMoveRate - keyMoveMoveRate0);
                    }else{
                        SetMoveRateValue(this.keyMoveRate - Decimal.One);
                    }
                break;
                // Fine steps for the move rate are 1.0, 0.1 and keyMoveMin (keyMoveMoveRate1 and
                // keyMoveMoveRate2).
                case MainCs.TagMoveRate1U:
                    SetMoveRateValue(this.keyMoveRate + keyMoveMoveRate1);
                break;
                case MainCs.TagMoveRate1D:
                    SetMoveRateValue(this.keyMoveRate - keyMoveMoveRate1);
                break;
                case MainCs.TagMoveRate2U:
                    SetMoveRateValue(this.keyMoveRate + keyMoveMoveRate2);
                break;
                case MainCs.TagMoveRate2D:
                    SetMoveRateValue(this.keyMoveRate - keyMoveMoveRate2);
                break;
                case MainCs.TagMoveRate3U:
                    SetMoveRateValue(this.keyMoveRate + keyMoveMin);
                break;
                case MainCs.TagMoveRate3D:
                    SetMoveRateValue(this.keyMoveRate - keyMoveMin);
                break;
                case MainCs.TagIdPwShow:
                    // パスありダイアログ
                    this.HideAllDialog();
                    // アカウント、パスワード入力画面に遷移
                    this.SetEnabled(MainCs.TagShowPass, true);
                    this.inputPass.contentType = InputField.ContentType.Password;
                    this.ShowDialog(canvasOption1);
                    this.inputMail.GetComponent<UnityEngine.UI.Selectable>().Select();
                    break;
                case MainCs.TagShowPass:
                    // Showing the password disables its own button, so it stays visible until the
                    // dialog is opened again.
                    this.SetEnabled(MainCs.TagShowPass, false);
                    this.inputPass.contentType = InputField.ContentType.Standard;
                    this.inputPass.GetComponent<UnityEngine.UI.Selectable>().Select();
                    break;
                case MainCs.TagIdPwCommit:
                    // 入力したアカウント、パスワード取得
                    // ファイルリスト表示
                    PlayerPrefs.SetString(MainCs.PpfKey_UserMail, this.inputMail.text);
                    // Mail and password are stored in PlayerPrefs, the password encrypted. Upload
                    // reads them from there, not from the input fields.
                    MainCs.SavePass(this.inputPass.text);
                    PlayerPrefs.Save();
                    this.HideAllDialog();
                    this.ExecuteDowLoadList(false);
                    break;
                case MainCs.TagDialogXOpt1:
                    // パスありダイアログ
                    this.HideAllDialog();
                    break;
                case MainCs.TagDialogFile:

                    // When unlocked, the file dialog opens only after the list response arrives
                    // (see the top of Update). When locked, it opens at once, empty, with upload
                    // and login disabled.
                    if (this.Unlock){
                        
                        this.ExecuteDowLoadList( false );
                        
                    }else{
                        this.isInsertMode = false;
                        this.downLoadList.ClearItem();
                        this.SetEnabled(MainCs.TagUpLoad, false);
                        this.SetEnabled(MainCs.TagIdPwShow, false);
                        this.textMessage.text = "";
                        this.ShowFileDialog(false);
                    }
                    break;
                case MainCs.TagInsert:
                    // Insert requests the list again with true. In insert mode the response
                    // handler clears the message even when writing is allowed.
                    this.ExecuteDowLoadList(true);
                    break;
                case MainCs.TagFileDialogClose:
                    this.HideAllDialog();
                    break;
                case MainCs.TagDownLoadSvgData:
                    // The user and data ids come from the chosen list item. Unlock chooses between
                    // the two download URLs, and the result is loaded in the response handler.
                    Dictionary<string, string> gDic = new Dictionary<string, string>();
                    gDic.Add("key1", MainCs.downLoadUserId);
                    gDic.Add("key2", MainCs.downLoadDataId);
                    gDic.Add("key3", MainCs.appVersion);
                    if (this.Unlock){
                        postExecute(REQUEST_TYPE.ExecuteDowLoadSvgData, MainCs.downloadSvgDataUrl, gDic);
                    }else{
                        postExecute(REQUEST_TYPE.ExecuteDowLoadSvgData, MainCs.lockDownloadSvgDataUrl, gDic);
                    }

                    break;
                case MainCs.TagUpLoad:
                    // One SvgCs built from the layer and the current memo provides the SVG body
                    // and both headers. The serialized layer data travels alongside them so the
                    // server copy can be reloaded for editing.
                    SvgCs svgCs = new SvgCs(this.layer, this.inputMemo.text );

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("key1", PlayerPrefs.GetString(MainCs.PpfKey_UserMail));
                    dic.Add("key2", MainCs.GetSavedPass());
                    dic.Add("key3", MainCs.appVersion);
                    dic.Add("key4", svgCs.GetSVG());
                    dic.Add("key5", this.layer.GetSerializeData());
                    dic.Add("key6", this.inputMemo.text);
                    dic.Add("key7", svgCs.GetDownLoadFileHeader());
                    dic.Add("key8", svgCs.GetViewFileHeader());
                    postExecute(REQUEST_TYPE.ExecuteUpLoad, MainCs.uploadUrl, dic);
                    break;

                case MainCs.TagLoad:
                    this.HideAllDialog();
                    string svgc = "";
                    // When the loader reports true but returns an empty string, the chosen file
                    // was not usable. A hint stays on screen because btnStateFix then skips the
                    // button refresh.
                    if (new WindowsFileIO().LoadSvgFile(out svgc) && svgc == "")
                    {
                        btnStateFix = false;
                        this.textA.text = "当アプリケーションで保存したsvgファイルを選択してください。";
                    }
                    // Any non-empty result is loaded the same way as Ctrl+L: clear the board,
                    // parse with the "OK!" prefix, fit the camera, go to the default mode and save
                    // history.
                    if (svgc != "")
                    {
                        this.layer.InitBoard();
                        this.loadFromSaveFileData("OK!" + svgc);
                        this.MoveCameraShowAll();
                        this.ChangeDefaultMode();
                        this.saveHistory();
                    }
                    break;
                case MainCs.TagSave:

                    // The saved file is the download header and the SVG markup, followed by the
                    // serialized layer data inside an XML comment. SVG viewers ignore the comment,
                    // so the file still displays normally.
                    string outputSvg = "";

                    SvgCs svgCs2 = new SvgCs(this.layer, this.inputMemo.text );
                    outputSvg += svgCs2.GetDownLoadFileHeader();


                    outputSvg += svgCs2.GetSVG();



                    outputSvg += "\r\n";


                    outputSvg += "<!--svgc";
                    outputSvg += "\r\n";
                    outputSvg += this.layer.GetSerializeData();
                    outputSvg += "\r\n";
                    outputSvg += "-->";
                    outputSvg += "\r\n";

                    new WindowsFileIO().SaveTextFile("svg", outputSvg);
                    this.HideAllDialog();
                    break;
                case MainCs.TagNew:
                    this.NewBoard();
                    break;
                case MainCs.TagLink:
                    
                    if (this.Unlock){
                        Application.OpenURL (downloadUrl);
                    }else{
                        Application.OpenURL (lockDownloadUrl);
                    }
                    break;
                case MainCs.TagOpenPath:
                    // Opening or closing acts on the first selected path only, then returns to the
                    // default mode.
                    this.Commit(this.layer.GetSelectedPath()[0], false);
                    this.ChangeDefaultMode();
                    this.saveHistory();
                    break;
                case MainCs.TagClosePath:
                    this.Commit(this.layer.GetSelectedPath()[0], true);
                    this.ChangeDefaultMode();
                    this.saveHistory();
                    break;
                case MainCs.TagSelectedCancel:
                    this.layer.UnSelectAllNode();
                    break;
                case MainCs.TagSelectAll:
                    this.SetAllSelect();
                    break;
                case MainCs.TagRemoveNodes:
                    // Only nodes of selected paths are removed, and one history entry covers them
                    // all.
                    this.layer.RemoveNodes(this.layer.GetSelectedPathNodes());
                    this.saveHistory();
                    break;

                case MainCs.TagNNS:

                {
                    //セグメント追加（輪切り）

                    List<GameObject> cSegments = this.layer.GetAllSelectedPathNodes();
                    // The selection is cleared first, and only the two end nodes of the new link
                    // are selected afterwards.
                    this.layer.UnSelectAllNode();

                    PathCS path1 = cSegments[0].GetComponent<NodeCS>().Path;
                    PathCS path2 = cSegments[1].GetComponent<NodeCS>().Path;
                    
                    // When neither node IsCorner, AddSegment joins them directly. Otherwise a new
                    // node at the other node's position is added from the first non-corner node's
                    // path. When both are corners, a new two-node path is built at their positions
                    // and both original paths stay unchanged.
                    bool cornered1 = path1.IsCorner(cSegments[0]);
                    bool cornered2 = path2.IsCorner(cSegments[1]);
                    
                    List<GameObject> vacantNodes = new List<GameObject>();
                    //途中途中の場合は
                    if( ! cornered1 && ! cornered2){
                        vacantNodes.AddRange(AddSegment(cSegments));
                    }else{
                        PathCS targetPath = null;
                        Vector3 targetPosition = Vector3.zero;
                        if (!cornered1){
                            targetPosition = ComCs.CloneVector(cSegments[1]);
                            targetPath = path1;
                            vacantNodes.Add(cSegments[0]);
                        } else if (!cornered2)
                        {
                            targetPosition = ComCs.CloneVector(cSegments[0]);
                            targetPath = path2;
                            vacantNodes.Add(cSegments[1]);
                        }else{
                            targetPosition = ComCs.CloneVector(cSegments[1]);
                            targetPath = this.layer.AddPath();
                            vacantNodes.Add(targetPath.AddPathNode(ComCs.CloneVector(cSegments[0])));
                        }
                        vacantNodes.Add(targetPath.AddPathNode(vacantNodes[0], targetPosition));
                    }
                    vacantNodes[0].GetComponent<NodeCS>().SetSelect(true);
                    vacantNodes[1].GetComponent<NodeCS>().SetSelect(true);
                    this.saveHistory();
                    break;
                }
                case MainCs.TagNNN:
                {

                    //セグメント削除（ポイントを切り取る）

                    GameObject node = this.layer.GetOnlyOneSelectedNode();
                    PathCS path = node.GetComponent<NodeCS>().Path;
                    GameObject previousNode = path.GetPrevNode(node);
                    Vector3 previousPosition = ComCs.CloneVector(node);
                    this.layer.UnSelectAllNode();
                    // A duplicate node is inserted at the same position before the selected node,
                    // and the segment between the two is deleted. This cuts the path at that point
                    // without moving anything.
                    GameObject node2 = path.InsertNode(node, previousPosition);
                    GameObject[] deleteNodes = this.DeleteSegment(node2, node);
                    // Of the two cut ends, the first is selected and the second is pinned back to
                    // the original position.
                    deleteNodes[0].GetComponent<NodeCS>().SetSelect(true);
                    deleteNodes[1].transform.position = ComCs.CloneVector(previousPosition);
                    this.saveHistory();
                    break;
                }
                case MainCs.TagSdel:
                {
                    //セグメント削除

                    List<GameObject> segments = this.layer.GetFirstSelctedGroup();

                    PathCS path = segments[0].GetComponent<NodeCS>().Path;
                    this.layer.UnSelectAllNode();
                    bool sdeled = false;
                    // In an open path, a selected segment that touches an end is removed by
                    // deleting that end node, which shortens the path. Any other segment, and
                    // every segment of a closed path, is cut with DeleteSegment.
                    if (! path.Closed)
                    {
                        if (path.IsBeginOrEnd(segments[0])){
                            sdeled = true;
                            this.layer.RemoveNodes(path, segments[0]);
                        } else if(path.IsBeginOrEnd(segments[1])){
                            sdeled = true;
                            this.layer.RemoveNodes(path, segments[1]);
                        }
                    }
                    if (! sdeled){
                        this.DeleteSegment(segments);
                    }
                    
                    this.saveHistory();
                    break;
                }
                case MainCs.TagS2n:
                {
                    //セグメント２n

                    List<GameObject> segments = this.layer.GetFirstSelctedGroup();
                    this.layer.UnSelectAllNode();
                    
                    PathCS path = segments[0].GetComponent<NodeCS>().Path;
                    // The new node goes at the centre of the selected segment, before its second
                    // node, and is the only node selected afterwards.
                    GameObject newNode = path.InsertNode(segments[1],ComCs.GetCenter(segments));
                    path.SetSelectNode(newNode, true);
                    this.saveHistory();

                    break;
                }
                case MainCs.TagAddIntersectionNode:
                {

                    //交わるパスにノードを追加する

                    Dictionary<PathCS, List<List<GameObject>>> pathSegments = this.layer.GetSelctedNodeGroup();

                    // All selected segment pairs from every path are collected. The first two
                    // pairs define the two lines, so at least two selected segments are needed.
                    List<List<GameObject>> knifes = new List<List<GameObject>>();
                    foreach (KeyValuePair<PathCS, List<List<GameObject>>> kvp in pathSegments)
                    {
                        knifes.AddRange(kvp.Value);
                    }

                    PathCS path = knifes[0][0].GetComponent<NodeCS>().Path;
                    Vector3 point = ComCs.GetInteresectionPoint(
                        knifes[0][0].transform.position,
                        knifes[0][1].transform.position,
                        knifes[1][0].transform.position,
                        knifes[1][1].transform.position
                    );


                    this.layer.UnSelectAllNode();

                    // The intersection point is inserted into the first segment, before its second
                    // node. The second segment is not changed.
                    GameObject newNode = path.InsertNode(knifes[0][1], point);

                    path.SetSelectNode(newNode, true);

                    this.saveHistory();
                    break;
                }
                case MainCs.TagErase:
                {

                    //消し具合をスライダーで調整

                    List<GameObject> segments = this.layer.GetFirstSelctedGroup();
                    this.layer.UnSelectAllNode();

                    // The cut is made first at the current erase length, and the sliders then
                    // adjust it.
                    this.InsertEditNodes(segments);
                    this.SetEraseValue(this.eraseLength);
                    
                    GameObject[] deleteNodes = this.DeleteSegment(this.editNodes);
                    this.editNodes.Clear();
                    // For a closed path the two cut ends are kept in the opposite order, and the
                    // erase line is drawn only in that case.
                    if (this.editingPathClosed)
                    {
                        this.editNodes.Add(deleteNodes[1]);
                        this.editNodes.Add(deleteNodes[0]);
                        this.DrawEraseLine();
                    }else{
                        this.editNodes.Add(deleteNodes[0]);
                        this.editNodes.Add(deleteNodes[1]);
                    }
                    this.editNodes[0].GetComponent<NodeCS>().SetSelect(true);
                    this.editNodes[1].GetComponent<NodeCS>().SetSelect(true);

                    this.SetPanelMode(Panel_TL5, Panel_TR2);
                    break;
                }
                // Cancel joins the two cut ends again with AddSegment and removes the nodes it
                // returns. nodeShowOn goes back to the value saved as denNodeShowOn before
                // editing.
                case MainCs.TagEraseCancel:
                    //選択中パス削除
                    this.layer.RemoveNodes(this.AddSegment(this.editNodes));
                    //選択状態が変わるとブッキング値が変わるので編集前に戻す
                    this.nodeShowOn = this.denNodeShowOn;
                    this.SetNormalMode();
                    break;
                // Erase length steps are 1.0 and 0.1 (eraseDentRate1 and eraseDentRate2).
                case MainCs.TagErase1U:
                    this.SetEraseValue(this.eraseLength + eraseDentRate1);
                    break;
                case MainCs.TagErase1D:
                    this.SetEraseValue(this.eraseLength - eraseDentRate1);
                    break;
                case MainCs.TagErase2U:
                    this.SetEraseValue(this.eraseLength + eraseDentRate2);
                    break;
                case MainCs.TagErase2D:
                    this.SetEraseValue(this.eraseLength - eraseDentRate2);
                    break;
                case MainCs.TagEraseCommit:
                    //選択状態が変わるとブッキング値が変わるので編集前に戻す
                    this.nodeShowOn = this.denNodeShowOn;
                    this.SetNormalMode();
                    this.saveHistory();
                    break;
                
                case MainCs.TagSdent:
                {
                    //削った状態にする

                    List<GameObject> segments = this.layer.GetFirstSelctedGroup();
                    this.layer.UnSelectAllNode();

                    this.InsertEditNodes(segments);

                    PathCS path = segments[0].GetComponent<NodeCS>().Path;
                    // Both new nodes are inserted before the same second edit node, so the path
                    // runs e0, n1, n2, e1 while editNodes holds [e0, e1, n1, n2]. SetDentValue
                    // then moves the middle pair to form the dent.
                    this.editNodes.Add(path.InsertNode(this.editNodes[1], this.dentCenter));
                    this.editNodes.Add(path.InsertNode(this.editNodes[1], this.dentCenter));

                    foreach (GameObject node in this.editNodes)
                    {
                        path.SetSelectNode(node,true);
                    }
                    // Dent length and depth steps are 1.0, 0.1 and 0.025 (eraseDentRate1,
                    // eraseDentRate2 and eraseDentRate3).
                    this.SetDentValue(this.dentLength, this.dentDepth);
                    this.SetPanelMode(Panel_TL3, Panel_TR2);
                    break;
                }
                // Cancel removes all four edit nodes, including the two inserted when the dent
                // dialog opened.
                case MainCs.TagDentCancel:
                    this.nodeShowOn = this.denNodeShowOn;
                    this.layer.RemoveNodes(this.editNodes);
                    this.SetNormalMode();
                    break;
                case MainCs.TagDentLength1U:
                    this.SetDentValue(this.dentLength + eraseDentRate1, this.dentDepth);
                    break;
                case MainCs.TagDentLength1D:
                    this.SetDentValue(this.dentLength - eraseDentRate1, this.dentDepth);
                    break;
                case MainCs.TagDentLength2U:
                    this.SetDentValue(this.dentLength + eraseDentRate2, this.dentDepth);
                    break;
                case MainCs.TagDentLength2D:
                    this.SetDentValue(this.dentLength - eraseDentRate2, this.dentDepth);
                    break;
                case MainCs.TagDentLength3U:
                    this.SetDentValue(this.dentLength + eraseDentRate3, this.dentDepth);
                    break;
                case MainCs.TagDentLength3D:
                    this.SetDentValue(this.dentLength - eraseDentRate3, this.dentDepth);
                    break;

                case MainCs.TagDentDepth1U:
                    this.SetDentValue(this.dentLength, this.dentDepth + eraseDentRate1);
                    break;
                case MainCs.TagDentDepth1D:
                    this.SetDentValue(this.dentLength, this.dentDepth - eraseDentRate1);
                    break;
                case MainCs.TagDentDepth2U:
                    this.SetDentValue(this.dentLength, this.dentDepth + eraseDentRate2);
                    break;
                case MainCs.TagDentDepth2D:
                    this.SetDentValue(this.dentLength, this.dentDepth - eraseDentRate2);
                    break;
                case MainCs.TagDentDepth3U:
                    this.SetDentValue(this.dentLength, this.dentDepth + eraseDentRate3);
                    break;
                case MainCs.TagDentDepth3D:
                    this.SetDentValue(this.dentLength, this.dentDepth - eraseDentRate3);
                    break;

                case MainCs.TagDentCommit:
                    //選択状態が変わるとブッキング値が変わるので編集前に戻す
                    this.nodeShowOn = this.denNodeShowOn;
                    this.SetNormalMode();
                    this.saveHistory();
                    break;
                
                case MainCs.TagCameraInit:
                    this.MoveCameraShowAll();
                    break;
                // Camera vectors point opposite to the button direction, e.g. CameraL is (+1, 0,
                // 0). Zoom in is -1 on z and zoom out is +1.
                case MainCs.TagCameraL:
                    this.MoveCameraKey(new Vector3(1, 0, 0));
                    break;
                case MainCs.TagCameraR:
                    this.MoveCameraKey(new Vector3(-1 ,0, 0));
                    break;
                case MainCs.TagCameraD:
                    this.MoveCameraKey(new Vector3(0, 1, 0));
                    break;
                case MainCs.TagCameraU:
                    this.MoveCameraKey(new Vector3(0 ,-1, 0));
                    break;
                case MainCs.TagLBZoomIn:
                    this.MoveCameraKey(new Vector3(0, 0, -1));
                    break;
                case MainCs.TagLBZoomOut:
                    this.MoveCameraKey(new Vector3(0, 0, 1));
                    break;
                case MainCs.TagMoveD:
                    this.MoveNodeKey(new Vector3(0, 1, 0));
                    break;
                case MainCs.TagMoveU:
                    this.MoveNodeKey(new Vector3(0, -1, 0));
                    break;
                case MainCs.TagMoveL:
                    this.MoveNodeKey(new Vector3(+1, 0, 0));
                    break;
                case MainCs.TagMoveR:
                    this.MoveNodeKey(new Vector3(-1, 0, 0));
                    break;
                case MainCs.TagTest:
                    break;
            }
            // After any command the scene is redrawn, the button states are refreshed unless a
            // load failure asked to keep them, and the UI selection moves to ButtonFocus.
            this.Redraw();

            if( btnStateFix){
                this.SetButtonEnabled();
            }

            this.ButtonFocus.GetComponent<UnityEngine.UI.Selectable>().Select();
        }

        // After a dialog closes, pointer handling is skipped for dialogEnableWait frames, one
        // frame per decrement. A value of 3 skips the next three frames.
        if (0 < this.dialogEnableWait && ! this.dialogEnable)
        {
            this.dialogEnableWait--;
            return;
        }
        
        if (this.dialogEnable)
        {
            return;
        }

        
        // Press and release are handled in separate flags: touchTriggered marks a press this frame
        // and stateChanged marks a release inside the drawing area.
        int stateNumber = -1;   // 0=left button, 1=right button / touch, 2=wheel button, -1=no push
        bool stateChanged = false;
        bool touchTriggered = false;
        Vector2 screenPosition = Vector2.zero;

        // With no touch or a single touch, any pinch in progress is dropped by setting its start
        // length back to -1.
        if (Input.touchCount == 0)
        {
            this.pinchInOutStartLength = -1f;
        }else{
            // A single touch counts as the left button. Began counts as a press and Ended as a
            // release, but only inside the drawing area.
            if (Input.touchCount == 1){
                this.pinchInOutStartLength = -1f;
                stateNumber = 0;
                Touch tch = Input.GetTouch(0);
                screenPosition = new Vector2(tch.position.x, tch.position.y);
                if(this.IsTouchArea(screenPosition.x)){
                    switch(tch.phase)
                    {   
                        case TouchPhase.Canceled:
                            break;
                        case TouchPhase.Began:
                            touchTriggered = true;
                            break;
                        case TouchPhase.Ended:
                            stateChanged = true;
                            break;
                    }

                }
            }
            else {
                if (Input.touchCount == 2){
                    Touch tch0 = Input.GetTouch(0);
                    Vector2 startPosition = new Vector2(tch0.position.x, tch0.position.y);

                    
                    if (this.IsTouchArea(startPosition.x)){
                        Touch tch1 = Input.GetTouch(1);

                        switch (tch0.phase){
                            case TouchPhase.Canceled:
                                break;
                            case TouchPhase.Began:
                                // When the first finger goes down, the distance between the two
                                // fingers becomes the base for later zoom steps.
                                this.pinchInOutStartLength = Vector3.Distance(tch0.position, tch1.position);
                                break;
                            case TouchPhase.Moved:
                                if (0 < this.pinchInOutStartLength)
                                {
                                    float endLength = Vector3.Distance(tch0.position, tch1.position);
                                    float distance = endLength - this.pinchInOutStartLength;
                                    // Each change of more than 10 pixels gives one zoom step, and
                                    // the base moves to the new distance. Example: base 200, now
                                    // 215 → zoom in, new base 215; then 223 is only 8 more, so no
                                    // step.
                                    if (10 < Mathf.Abs(distance)){
                                        if (0 < distance){
                                            MainCs.ClickedTag = MainCs.TagLBZoomIn;
                                        } else {
                                            MainCs.ClickedTag = MainCs.TagLBZoomOut;
                                        }
                                        this.pinchInOutStartLength = endLength;
                                    }
                                }
                                break;
                            case TouchPhase.Ended:
                                stateChanged = true;
                                break;
                        }
                    }
                    if (this.pinchInOutStartLength < 0){
                        this.textA.text = "MOVE";
                    }else{
                        this.textA.text = "ZOOM";
                    }
                }
            }
        }
        // A release outside the drawing area still runs the handle clean-up and button refresh
        // below, but not the release handling.
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)){ 
            if(this.IsTouchArea(Input.mousePosition.x)){
                stateChanged = true;
            }

            // When more than one node is selected, both handle nodes of any selected handle are
            // unselected, so a multi-selection never includes handles.
            List<GameObject> selectedNodes = this.layer.GetAllSelectedNodes();
            if ( 1 < selectedNodes.Count){
                
                foreach (GameObject node in selectedNodes)
                {
                    PathCS path = node.GetComponent<NodeCS>().Path;
                    if (path.IsHandle)
                    {
                        path.SetSelectNode(path.Nodes[0], false);
                        path.SetSelectNode(path.Nodes[1], false);
                    }
                }
            }

            this.SetButtonEnabled();
        }


        // When both buttons are held, the right one wins. leftClick keeps the last pressed button,
        // because on the release frame neither is held and stateNumber is -1.
        if (Input.GetMouseButton(0)){
            stateNumber = 0;
            
        }
        if (Input.GetMouseButton(1)){
            stateNumber = 1;
        }
        if(stateNumber == 0){
            this.leftClick = true;
        }else if (stateNumber == 1){
            this.leftClick = false;
        }

        if(stateChanged){
            switch (this.editMode) {
	            // Releasing in free select mode throws away the unfinished lasso and its drawn
	            // line.
	            case EDIT_MODE.FREE_SELECT_MODE:
                    this.freeSelectNodeList.Clear();
                    this.freeLines.points3.Clear();
                    this.freeLines.Draw3D();
                    SetButtonEnabled();
                    break;
                case EDIT_MODE.SEGMENT_DRAW_MODE:
                    if (this.segmentDrawNew == null)
                    {
                        Debug.Log("this.segmentDrawNew == null");
                    }else{
                        PathCS _path = segmentDrawNew.GetComponent<NodeCS>().Path;
                        bool remove = false;
                        // A drawn segment path is discarded when it has a single node, or two
                        // nodes at about the same spot. Otherwise it is committed as an open path
                        // with its own history entry.
                        if (_path.Nodes.Count == 1){
                            remove = true;
                        } else if (_path.Nodes.Count == 2){
                            remove = ComCs.IsApproximately(_path.Nodes[0].transform.position, _path.Nodes[1].transform.position);
                        }
                        if (remove){
                            this.layer.RemovePath(_path);
                        } else {
                            _path.Commit(false);
                            this.saveHistory();
                        }
                    }
                    SetButtonEnabled();
                	break;
            }
            // Every release ends the current touch and node drag.
            this.touchStarted = false;
            this.nodeTouching = false;
            if (this.nodeMoved) {
                // concatで移動したら消されたノードがあった場合 選択状態の進む先がない
                //選択状態が１個で
                //その１つのノードがドラッグ中に
                //重複ノード削除対象だったら
                //saveHistryせず次のドラッグを待つ。
                if (this.IsConcat(this.snapConcatNode, this.clickingNode))
                {
                    // The drag ended snapped onto a joinable node. If that node is on another
                    // path, ConcatPath joins the two paths and the doubled joint node is removed.
                    // If it is on the same path, the begin node is removed (only when neither end
                    // is a Bézier node), the path is closed and the concat flag cleared.
                    PathCS sncPathCs = this.snapConcatNode.GetComponent<NodeCS>().Path;
                    if (sncPathCs != this.clickingNode.GetComponent<NodeCS>().Path)
                    {
                        GameObject concatedNode = this.ConcatPath(this.snapConcatNode, this.clickingNode);
                        PathCS path2 = concatedNode.GetComponent<NodeCS>().Path;
                        GameObject nextNode = path2.GetNextNode(concatedNode);
                        path2.RemoveNode(concatedNode);
                        if (path2.IsBezierNode(nextNode))
                        {
                            path2.GetHandle(nextNode);
                        }
                    } else {
                        if (!sncPathCs.IsBezierNode(sncPathCs.GetBeginNode()) && !sncPathCs.IsBezierNode(sncPathCs.GetEndNode()))
                        {
                            sncPathCs.RemoveNode(sncPathCs.GetBeginNode());
                            sncPathCs.SetSelectNode(sncPathCs.GetBeginNode(), true);
                        }
                        this.Commit(sncPathCs, true);
                        sncPathCs.IsConcat = false;
                    }
                    this.layer.UnSelectAllNode();
                    this.SetButtonEnabled();
                    this.snapedEndToBeginInAddMode = false;
                }

                // History is skipped when the only selected node is a path's sole node. The next
                // drag then saves it instead.
                bool skipHistory = false;
                GameObject selectedNode = this.layer.GetOnlyOneSelectedNode();
                if( selectedNode != null){
                    if(selectedNode.GetComponent<NodeCS>().Path.Nodes.Count == 1){
                        skipHistory = true;
                    }
                }
                if (!skipHistory)
                {
                    this.saveHistory();
                }
                this.nodeMoved = false;
            }else{
                
                // Clicking an already selected node without dragging unselects it: the whole path
                // in path select mode, otherwise just that node, unless the gesture panned the
                // camera. Node add mode is excluded.
                if (this.clickedNodeReclick)
                {
                    if (this.editMode.Equals(MainCs.EDIT_MODE.PATH_SELECT_MODE))
                    {
                        if (this.clickingNode != null) {
                            this.clickingNode.GetComponent<NodeCS>().Path.SetSelectAllNode(false);
                            this.SetButtonEnabled();
                        }
                    } else if (!this.editMode.Equals(MainCs.EDIT_MODE.NODE_ADD_MODE))
                    {
                        if (this.clickingNode != null)
                        {
                            if (!this.isCameraMove)
                            {
                                this.clickingNode.GetComponent<NodeCS>().SetSelect(false);
                            }
                            this.SetButtonEnabled();
                        }
                    }
                    this.clickedNodeReclick = false;
                }


                // A left release in marquee zoom zooms to the marked area. The mode then goes back
                // to the default when the board has nodes, and to node add when it is empty.
                if (this.editMode.Equals(MainCs.EDIT_MODE.MARQUEEZOOM_MODE) && this.leftClick)
                {
                    this.MaZoom();
                    if (0 < this.layer.NodeCount){
                        this.ChangeDefaultMode();
                    }else{
                        this.ChangeMode(EDIT_MODE.NODE_ADD_MODE);
                    }
                    this.SetButtonEnabled();
                }
                // A square is made only when the pointer moved more than 20 screen pixels between
                // press and release, so a plain click does not create one.
                if (this.editMode.Equals(MainCs.EDIT_MODE.SQUARE_MODE)
                && 20f < Vector3.Distance(this.inputStartPositionDisplay, this.inputEndPositionDisplay)
                && this.leftClick)
                {
                    this.EndSquare();
                    this.ChangeDefaultMode();
                    this.SetButtonEnabled();
                }

            }
            if (this.editMode.Equals(MainCs.EDIT_MODE.NODE_ADD_MODE))
            {
                // When the last node was snapped onto the first and the path has more than three
                // nodes, that last doubled node is removed and the path is closed. For example,
                // five nodes with the fifth on the first become a closed four-node loop.
                if (this.snapedEndToBeginInAddMode)
                {
                    PathCS onlyPath = this.layer.GetOnlyOneSelectedNode().GetComponent<NodeCS>().Path;
                    if (3 < onlyPath.Nodes.Count){
                        this.layer.RemoveNodes( onlyPath.Nodes[onlyPath.Nodes.Count - 1]);
                        onlyPath.Commit(true);
                        this.SetButtonEnabled();
                    }
                } else {
                    // In node add mode, a single selected node that is no longer an end means
                    // adding cannot continue, so the mode switches to rectangle select.
                    GameObject objectNode = this.layer.GetOnlyOneSelectedNode();
                    if (objectNode != null){
                        if (! objectNode.GetComponent<NodeCS>().Path.IsBeginOrEnd( objectNode ) )
                        {
                            this.layer.UnSelectAllNode();
                            this.SetButtonEnabled();
                            this.ChangeMode(MainCs.EDIT_MODE.RECT_SELECT_MODE);
                            this.saveHistory();
                        }
                    }
                }
            }
            this.SetText("");
            this.Redraw();

        }
        // A single touch also sets stateNumber to 0, so the mouse position replaces the touch
        // position here; Unity by default mirrors the first touch to the mouse.
        if (stateNumber != -1){
            screenPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }

        // The camera and screen positions at the press are kept. Panning is measured from them,
        // and a drag starts only after the pointer leaves the press pixel.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            touchTriggered = true;
            this.cameraStartPosition = ComCs.CloneVector(this.main_camera.transform.position);
            this.inputStartPositionDisplay = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            this.nodeClickStartPositionDisplay = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }

        if (!this.IsTouchArea(screenPosition.x)){
            return;
        }

        if (touchTriggered)
        {
            /* パネルのトリガー */
            this.touchStarted = true;
            this.nodeDraging = false;
        }

        GameObject snapNode = null;

        Vector3 mousePosition = this.unprojectMousePosition(screenPosition);

        Vector3 snapMousePosition = Vector3.zero;
        bool flgSnapOff = true;

        // A single selected handle node is never snapped to other nodes, and the grid snap is told
        // when the dragged node is a handle.
        GameObject tOnlyNode = this.layer.GetOnlyOneSelectedNode();
        bool isHandle = false;
        if(tOnlyNode != null)
        {
            if(tOnlyNode.GetComponent<NodeCS>().Path.IsHandle)
            {
                isHandle = true;
            }
        }
        if (this.snapOn && ! isHandle)
        {
            snapNode = this.GetNodeSnap(mousePosition, this.clickingNode);
            if (snapNode != null)
            {
                // A snap target is marked for joining only during an actual drag, so simply
                // hovering over a node never joins paths.
                if(IsConcat(snapNode, this.clickingNode) && this.nodeMoved)
                {
                    this.snapConcatNode = snapNode;
                    this.snapConcatNode.GetComponent<NodeCS>().Path.IsConcat = true;
                }
                flgSnapOff = false;
                snapMousePosition = snapNode.transform.position;
            } else {

                this.snapConcatNode = null;
                this.layer.SetConcatFree();
            }
        }
        // With no node to snap to, the position snaps to the grid, and any join marking left over
        // from earlier frames is cleared.
        if (flgSnapOff)
        {
            snapMousePosition = this.snapPosition(mousePosition, isHandle);
            this.snapConcatNode = null;
            this.layer.SetConcatFree();
        }

        // A left press records where the gesture started. Marquee zoom never picks a node, so a
        // press there always starts a new zoom area.
        if (touchTriggered && stateNumber == 0)
        {
            this.isCameraMove = false;
            this.textA.text = "";
            this.snapedEndToBeginInAddMode = false;
            this.touchStartSnapedPosition = ComCs.CloneVector(snapMousePosition);
            this.rectStartPosition = ComCs.CloneVector(mousePosition);
            if (this.editMode.Equals(MainCs.EDIT_MODE.MARQUEEZOOM_MODE))
            {
                this.clickingNode = null;
            }else{
                this.clickingNode = this.GetClickingNode(mousePosition);
            }
            if (this.clickingNode != null)
            {
                this.touchStartSnapedPosition = ComCs.CloneVector(snapMousePosition);
                switch (this.editMode)
                {
                    case EDIT_MODE.NODE_ADD_MODE:
                        
                        // Pressing on a node in node add mode removes a selected single-node path,
                        // so an unfinished one-node path is not left behind.
                        if(tOnlyNode != null){
                            PathCS tPath = tOnlyNode.GetComponent<NodeCS>().Path;
                            if (tPath.Nodes.Count == 1){
                                //選択中にノード追加モードでセグメントを作った場合最低１ノードの場合は消す
                                this.layer.RemovePath( tPath);
                            }
                        }
                        break;
                    case EDIT_MODE.MARQUEEZOOM_MODE:
                        this.ChangeDefaultMode();
                        break;
                    default:
                        break;
                }

            	// 選択ノードでかつ重複したノードを選択状態にしない 複数のパスのノードを一括で選択したときの不具合対策
				//移動開始時点で再セレクトモードかどうかを判定
				NodeCS clickingNodeCs = this.clickingNode.GetComponent<NodeCS>();
				// Whether the node was already selected at press time is kept here. The release
				// code uses it to treat a click without a drag as unselect.
				this.clickedNodeReclick = clickingNodeCs.IsSelected;

                // Every selected node is selected again together with its handles, so dragging it
                // also moves its Bézier handles.
                foreach (PathCS segs in this.layer.Paths)
                {
                    foreach (GameObject node in segs.Nodes)
                    {
                        if (segs.IsSelectedNode(node))
                        {
                            segs.SetSelectNode(node, true);
                            segs.SetSelectHandle(node, true);
                        }
                    }
                }
                // Pressing a selected handle node reduces the selection to that handle alone.
                if (clickingNodeCs.Path.IsHandle && clickingNodeCs.IsSelected){
                    this.layer.UnSelectAllNode();
                    clickingNodeCs.SetSelect(true);
                }

            }
            if (this.editMode.Equals(MainCs.EDIT_MODE.NODE_ADD_MODE) && this.clickingNode == null)
            {
                //ノード追加する
                PathCS addPath = null;
                // A new point continues from the single selected node. From an interior node a new
                // path starts at its position, and from the begin node the path is reversed so the
                // new point is added at the end.
                GameObject lastNodeS = this.layer.GetOnlyOneSelectedNode();
                if (lastNodeS != null)
                {
                    addPath = lastNodeS.GetComponent<NodeCS>().Path;
                    addPath.SetSelectNode(lastNodeS, false);
                    if (addPath.IsCorner(lastNodeS))
                    {
                        addPath = this.layer.AddPath();
                        lastNodeS = addPath.AddPathNode(lastNodeS.transform.position);
                    } else if (addPath.IsBegin(lastNodeS))
                    {
                        addPath.ReverseNodeList();
                    }
                }else{
                    addPath = this.layer.AddPath();
                }
                GameObject newObject = addPath.AddPathNode(snapMousePosition);
                // A path's first node gets no history entry, so undo never stops at a lone point.
                if (1 < addPath.Nodes.Count)
                {
                    this.saveHistory();
                }
                this.touchStarted = true;
                this.nodeTouching = true;
                addPath.SetSelectNode(newObject, true);
            } else if (this.editMode.Equals(MainCs.EDIT_MODE.SEGMENT_DRAW_MODE) && this.clickingNode == null)
            {
                //ノード追加する
                this.layer.UnSelectAllNode();
                // Segment drawing always starts a new path at the press point. segmentDrawOld
                // stays null until the pointer has moved far enough.
                PathCS nPath = this.layer.AddPath();
                this.segmentDrawNew = nPath.AddPathNode(snapMousePosition);
                this.segmentDrawOld = null;

            } else if (
                (
                this.editMode.Equals(MainCs.EDIT_MODE.NODE_ADD_MODE) && this.clickingNode != null)
                || this.editMode.Equals(MainCs.EDIT_MODE.RECT_SELECT_MODE)
                || this.editMode.Equals(MainCs.EDIT_MODE.FREE_SELECT_MODE)
                || this.editMode.Equals(MainCs.EDIT_MODE.PATH_SELECT_MODE))
            {
                /* 四角選択/クリック */
                if (this.clickingNode == null)
                {
                    // An empty click clears the selection in every select mode except free select.
                    if (!this.editMode.Equals(MainCs.EDIT_MODE.FREE_SELECT_MODE))
                    {
                        this.layer.UnSelectAllNode();
                    }
                }else{
                    this.nodeTouching = true;
                    NodeCS clickingNodeCs = this.clickingNode.GetComponent<NodeCS>();
                    // In node add, rectangle and free select, an unselected node becomes selected.
                    // Node add mode and handle clicks first clear the whole selection, while the
                    // other cases clear only handles, so several nodes can be selected. In path
                    // select mode the clicked node's whole path is selected.
                    if (!clickingNodeCs.IsSelected)
                    {
                        if (this.editMode.Equals(MainCs.EDIT_MODE.NODE_ADD_MODE)
                            || this.editMode.Equals(MainCs.EDIT_MODE.RECT_SELECT_MODE)
                            || this.editMode.Equals(MainCs.EDIT_MODE.FREE_SELECT_MODE)
                            )
                        {
                            if (this.editMode.Equals(MainCs.EDIT_MODE.NODE_ADD_MODE)
                                || clickingNodeCs.Path.IsHandle)
                            {
                                //ハンドルで移動する前にノード移動で戻ってしまうバグ回避
                                this.layer.UnSelectAllNode();
                            }
                            else
                            {
                                //free_mode
                                this.layer.UnSelectAllHandle();
                            }
                            clickingNodeCs.SetSelect(true);

                            foreach (GameObject node in this.layer.GetAllSelectedPathNodes())
                            {
                                node.GetComponent<NodeCS>().Path.SetSelectHandle(node, true);
                            }
                        }
                        else if (clickingNode.GetComponent<NodeCS>().Path.IsHandle)
                        {
                            this.layer.UnSelectAllNode();
                            clickingNodeCs.SetSelect(true);
                        }
                        else
                        {
                            clickingNodeCs.Path.SetAllNodeSelect(true);
                        }
                    } else if (clickingNode.GetComponent<NodeCS>().Path.IsHandle){
                        //セットアンカーしていてもハンドルノードだったらセット状態を解除して
                        this.layer.UnSelectAllNode();
                        clickingNodeCs.SetSelect(true);
                    }
                }
            } else if (this.editMode.Equals(MainCs.EDIT_MODE.FREE_SELECT_MODE))
            {
                freeSelectLastNode = ComCs.CloneVector(screenPosition);
                freeSelectNodeList.Add(ComCs.CloneVector(mousePosition));
            }
            this.SetButtonEnabled();
        }
        if (this.touchStarted)
        {
            // A right drag, or a touch drag without a pinch, pans the camera. The offset is always
            // taken from the press point and the camera's start position, so it does not add up
            // from frame to frame.
            if (stateNumber == 1)
            {
                if (this.pinchInOutStartLength < 0)
                {
                    // cF scales screen pixels to world units from the camera depth. At z = -10 and
                    // nodeSizeS = 0.5, cF = 5 / 5 = 1, so one pixel moves the camera one unit.
                    float cF = 5 / (this.main_camera.transform.position.z * -1 * MainCs.nodeSizeS);
                    this.MoveCamera(this.cameraStartPosition.x + (this.inputStartPositionDisplay.x - screenPosition.x) / cF, this.cameraStartPosition.y + (this.inputStartPositionDisplay.y - screenPosition.y) / cF);
                    this.isCameraMove = true;
                }
            }else if (stateNumber == 0){
                if(
                    this.editMode.Equals(MainCs.EDIT_MODE.SEGMENT_DRAW_MODE)
                    && this.segmentDrawNew != null
                )
                {
                    PathCS _path = this.segmentDrawNew.GetComponent<NodeCS>().Path;
                    if (! ComCs.IsApproximately(this.segmentDrawNew.transform.position,snapMousePosition))
                    {
                        // A new node is added once the pointer is at least 0.18 units from the
                        // last node.
                        float dist = Vector3.Distance(snapMousePosition, segmentDrawNew.transform.position);
                        if (segmentDrawOld == null)
                        {
                            if (0.18f <= dist){
                                this.segmentDrawOld = this.segmentDrawNew;
                                this.segmentDrawNew = _path.AddPathNode(snapMousePosition);
                            }
                        }else if (0.18f <= dist){
                            GameObject newNode = _path.AddPathNode(snapMousePosition);
                            // When the new segment has the same direction as the previous one, in
                            // either orientation, the middle node is removed, so a straight stroke
                            // stays a single segment.
                            float directionAB = ComCs.GetDirection(segmentDrawNew, newNode);
                            if (
                                Mathf.Approximately(directionAB, lastSegmentRadius)
                                || Mathf.Approximately(ComCs.GetDirection(newNode, segmentDrawNew), lastSegmentRadius)
                            )
                            {
                                this.layer.RemoveNodes(this.segmentDrawNew);
                            }else{
                                this.segmentDrawNew.GetComponent<NodeCS>().SetSelect(false);
                                this.segmentDrawOld = segmentDrawNew;
                            }
                            this.segmentDrawNew = newNode;
                        }
                        if(this.segmentDrawOld != null)
                        {
                            this.lastSegmentRadius = ComCs.GetDirection(segmentDrawOld, segmentDrawNew);
                        }
                        this.segmentDrawNew.GetComponent<NodeCS>().SetSelect(true);
                    }
                }else if (this.nodeTouching){

                    /* ポイントドラッグ */

                    if (this.editMode.Equals(MainCs.EDIT_MODE.NODE_ADD_MODE)
                        || this.editMode.Equals(MainCs.EDIT_MODE.RECT_SELECT_MODE)
                        || this.editMode.Equals(MainCs.EDIT_MODE.FREE_SELECT_MODE)
                        || this.editMode.Equals(MainCs.EDIT_MODE.PATH_SELECT_MODE)
                        )
                    {
                        // With snap on, the first move to a new snapped position resets the start
                        // to the clicked node's own position, so the node jumps onto the grid and
                        // does not keep its click offset.
                        if ( this.snapOn && !nodeDraging && !this.touchStartSnapedPosition.Equals(snapMousePosition))
                        {
                            nodeDraging = true;
                            if (this.clickingNode != null)
                            {
                                this.touchStartSnapedPosition = ComCs.CloneVector(this.clickingNode.transform.position);
                            }
                        }
                        // A drag needs the snapped position to change, or a drag already in
                        // progress, and also a screen position different from the press pixel. A
                        // click that snaps to a different grid point without moving does not move
                        // the node.
                        if (
                            (
                                !this.touchStartSnapedPosition.Equals(snapMousePosition) || this.nodeDraging
                            )
                            && !this.nodeClickStartPositionDisplay.Equals((Vector2)Input.mousePosition)
                        )
                        {
                            nodeDraging = true;
							//ハンドルの移動だったら

							this.nodeMoved = true;
                            if(isHandle)
                            {
                                tOnlyNode.transform.position = snapMousePosition;
                                this.MoveHandle(tOnlyNode);
                            }else{
                                // The offset is start minus current snapped position, and it is
                                // always measured from the press, so repeated frames do not add
                                // up.
                                Vector3 vDiff = new Vector3(touchStartSnapedPosition.x - snapMousePosition.x, touchStartSnapedPosition.y - snapMousePosition.y, 0);
                                this.MovePosition(vDiff, false);
                            }
                            if (!stateChanged)
                            {
                                this.SetText(GetVectorPosition(snapMousePosition));
                            }
                        }
                    }
                } else {
                    
                    /* 四角（ポリゴン選択） */
                    if (this.editMode.Equals(MainCs.EDIT_MODE.RECT_SELECT_MODE)
                        || this.editMode.Equals(MainCs.EDIT_MODE.MARQUEEZOOM_MODE)
                        || this.editMode.Equals(MainCs.EDIT_MODE.SQUARE_MODE)
                        )
                    {
                        // While dragging a rectangle, the selection is cleared every frame before
                        // the rectangle is drawn. Marquee zoom keeps the selection unchanged.
                        inputEndPositionDisplay = new Vector2(screenPosition.x, screenPosition.y);
                        this.rectEndPosition = ComCs.CloneVector(mousePosition);
                        if (!this.editMode.Equals(MainCs.EDIT_MODE.MARQUEEZOOM_MODE))
                        {
                            this.layer.UnSelectAllNode();
                        }
                        this.DrawRect(this.rectStartPosition, this.rectEndPosition);

                        this.SetButtonEnabled();

                    }
                    
                    
                    if (this.editMode.Equals(MainCs.EDIT_MODE.FREE_SELECT_MODE))
                    {
                        // スタート地点の場合
                        if (freeSelectNodeList.Count == 0)
                        {
                            freeSelectLastNode = ComCs.CloneVector(screenPosition);
                            freeSelectNodeList.Add(mousePosition);
                        }else{
                            // A lasso point is added each time the pointer moves more than 5
                            // screen pixels.
                            if (5 < Vector3.Distance(freeSelectLastNode, screenPosition))
                            {
                                freeSelectLastNode = ComCs.CloneVector(screenPosition);

                                Vector3 linePositionB1 = ComCs.CloneVector(freeSelectNodeList.Last());
                                Vector3 handlePositionA1 = ComCs.CloneVector(mousePosition);
                                freeSelectNodeList.Add(mousePosition);
                                freeLines.points3.Add(ComCs.CloneVector(mousePosition));
                                if (2 < freeSelectNodeList.Count)
                                {
                                    // The newest lasso segment is tested against every earlier
                                    // segment except the last two, since neighbouring segments
                                    // always touch.
                                    for (int line2CountB = 1; line2CountB < freeSelectNodeList.Count - 2; line2CountB++)
                                    {
                                        Vector3 linePositionB2 = ComCs.CloneVector(freeSelectNodeList[line2CountB]);
                                        Vector3 handlePositionA2 = ComCs.CloneVector(freeSelectNodeList[line2CountB - 1]);
                                        if (ComCs.IsInteresection(linePositionB1, handlePositionA1, linePositionB2, handlePositionA2))
                                        {
                                            // new作成

                                            Vector3 intersectionPoint = ComCs.GetInteresectionPoint(linePositionB1, handlePositionA1, linePositionB2, handlePositionA2);
                                            // At a crossing, a closed polygon is built from the
                                            // intersection point through the lasso points after
                                            // it. Every node inside is toggled, and the lasso
                                            // restarts empty.
                                            List<Vector3> reJudgement = new List<Vector3>();
                                            reJudgement.Add(intersectionPoint);
                                            for (int line2CountB3 = line2CountB; line2CountB3 < freeSelectNodeList.Count - 1; line2CountB3++)
                                            {
                                                reJudgement.Add(freeSelectNodeList[line2CountB3]);
                                            }
                                            reJudgement.Add(reJudgement[0]);

                                            foreach (PathCS _path in this.layer.Paths)
                                            {
                                                foreach (GameObject _node in _path.Nodes)
                                                {
                                                    if (ComCs.IsPointInPolygon(_node.transform.position, reJudgement))
                                                    {
                                                        this.layer.ChangeNodeSelect(_node);
                                                    }
                                                }
                                            }
                                            freeSelectNodeList.Clear();
                                            this.SetButtonEnabled();

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The snap to the begin node is checked again on every drag frame. It holds only with
            // snap on, a single selected node, more than three nodes, and the begin node as the
            // snap target, which the release code uses to close the path.
            this.snapedEndToBeginInAddMode = false;
            if (this.editMode.Equals(MainCs.EDIT_MODE.NODE_ADD_MODE)
                || this.editMode.Equals(MainCs.EDIT_MODE.SEGMENT_DRAW_MODE))
            {
                if (this.snapOn)
                {
                    GameObject lastNode = this.layer.GetOnlyOneSelectedNode();
                    if (lastNode != null)
                    {
                        PathCS lastPath = lastNode.GetComponent<NodeCS>().Path;
                        if (3 < lastPath.Nodes.Count){
                            if (lastPath.GetBeginNode() == GetNodeSnap(mousePosition, lastNode)){
                                this.snapedEndToBeginInAddMode = true;
                            }
                        }
                    }
                }
            }
        }
        this.Redraw();

    }
}
