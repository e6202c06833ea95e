/*
 * Builds the editor's tool buttons from a text table, and drives the camera, node picking, node
 * movement, grid and node snapping, and the upload request. NewButton parses each table row into a
 * parent panel, a position and a 64-pixel atlas cell, then creates the button through one of three
 * helpers that register it in ButtonList by id. The camera helpers share zIndex and zList:
 * MoveCamera takes its depth from zList[zIndex][0], ZoomCamera steps zIndex, and SetCenter and
 * SetZoom nudge the camera until chosen screen points land where they should. Picking, moving and
 * snapping all walk the layer's paths and their nodes. Post runs as a coroutine and reports its
 * outcome only through postRet and postResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Vectrosity;

public partial class MainCs : MonoBehaviour {




    //---------------------------------------------------------------------------------メニュー

    private void NewButton() {
        //配置の親
        Dictionary<string, Transform> parents = new Dictionary<string, Transform> {
            { "parentTL", ComCs.GetRectTransform(canvasRoot.transform, Panel_TL) },
            { "parentTL3", ComCs.GetRectTransform(canvasRoot.transform, Panel_TL3) },
            { "parentTL4", ComCs.GetRectTransform(canvasRoot.transform, Panel_TL4) },
            { "parentTL5", ComCs.GetRectTransform(canvasRoot.transform, Panel_TL5) },
            { "parentTL6", ComCs.GetRectTransform(canvasRoot.transform, Panel_TL6) },
            { "parentTL7", ComCs.GetRectTransform(canvasRoot.transform, Panel_TL7) },
            { "parentTR", ComCs.GetRectTransform(canvasRoot.transform, Panel_TR) },
            { "parentTR3", ComCs.GetRectTransform(canvasRoot.transform, Panel_TR3) },
            { "parentTR4", ComCs.GetRectTransform(canvasRoot.transform, Panel_TR4) },
            { "parentTR5", ComCs.GetRectTransform(canvasRoot.transform, Panel_TR5) },
            { "parentFile", ComCs.GetRectTransform(canvasFile.transform, "Panel_D1") },
            { "parentOpt1", ComCs.GetRectTransform(canvasOption1.transform, "Panel_D1") },
            { "parentOpt2", ComCs.GetRectTransform(canvasOption2.transform, "Panel_D2") },
            { "parentOpt3",ComCs.GetRectTransform(canvasOption3.transform,"Panel")},
            { "parentOpt4",ComCs.GetRectTransform(canvasOption4.transform,"Panel")}
        };

        // Every button sprite is a 64x64 cell cut from this one atlas texture by GetSprite.
        Texture2D src = Resources.Load<Texture2D>("Sprite/texture");
        List<string> buttonList = new List<string>();
        // These are shared "column, row," pairs appended to rows below. The trailing comma keeps
        // the column count equal to rows that spell out their own pair.
        string btnYellowRight = "3, 5,";
        string btnYellowLeft = "5, 5,";
        string btnClose = "6, 0,";
        string btnOK = "7, 0,";
        string btnRadioOff = "0, 8,";
        string btnRadioOn = "0, 9,";
        string btnRed = "6, 5,";
        string btnBlue = "7, 5,";
        string btnU = "4, 3,";
        string btnD = "4, 4,";
        string btnR = "5, 4,";
        string btnL = "3, 4,";
        //               ボタンＩＤ                      グループ                   模様              x     y   上   左
        buttonList.Add("TagTest,               parentTL,   normal,	160, -60,	2, 4,");
        // Each row is "id, parent key, kind, x, y, column, row," split on commas. The tabs and
        // spaces only align the columns and are removed by Trim. The parent key must be one of the
        // keys in parents.
        buttonList.Add("TagDialogFile,         parentTL,		normal,		0,	 0,	0, 0,");
        buttonList.Add("TagNodeAdd,            parentTL,		radio,	  0, -80,	0, 1,");
        buttonList.Add("TagSegmentDraw,        parentTL,   radio,	  0,-160,	0, 2,");
        buttonList.Add("TagSquare,             parentTL,   radio,	  0,-240,	0, 3,");
        buttonList.Add("TagColorChange1,       parentTL,   normal,	 80, -80,	" + btnRadioOff);  //黒に設定
        buttonList.Add("TagColorChange2,       parentTL,   normal,	 80, -80,	" + btnRadioOn);  //白に設定
        buttonList.Add("TagColorDialog,        parentTL,   normal,	 80, -80,	1, 8,");    //カラーダイアログ選択中
        buttonList.Add("TagSelectRect,         parentTL,    radio,	  0,-400,	0, 4,");
        buttonList.Add("TagSelectPath,         parentTL,    radio,	  0,-480,	0, 5,");
        buttonList.Add("TagInsert,             parentTL,   normal,   0,-640,	0, 7,");
        buttonList.Add("TagCopyPaste,          parentTL,   normal,	 80,-640,	2, 4,");
        buttonList.Add("TagFhb,                parentTL,   normal,	160,-640,	2, 8,");
        // TagB2N is created at the same position in the same panel as TagFhb, as are some other
        // rows (for example TagColorChange1, TagColorChange2, TagColorDialog and TagOpenPath at
        // 80,-80).
        buttonList.Add("TagB2N,                parentTL,   normal,	160,-640,	6, 9,");
        buttonList.Add("TagUndo,               parentTL,   normal,	 80,   0,	1, 0,");
        buttonList.Add("TagRedo,               parentTL,   normal, 160,   0,	2, 0,");
        buttonList.Add("TagOpenPath,           parentTL,   normal,	 80, -80,	1, 1,");
        buttonList.Add("TagClosePath,          parentTL,   normal,	160, -80,	2, 1,");
        buttonList.Add("TagSelectedCancel,     parentTL,   normal,  80,-160,	2, 3,");
        buttonList.Add("TagSelectAll,          parentTL,   normal, 160,-160,	2, 2,");
        buttonList.Add("TagRemoveNodes,        parentTL,   normal,	 80,-240,	1, 2,");
        buttonList.Add("TagNNS,                parentTL,   normal,	160,-240,	1, 3,");
        buttonList.Add("TagSdel,               parentTL,   normal,	 80,-320,	1, 5,");
        buttonList.Add("TagS2n,                parentTL,   normal,	160,-320,	1, 4,");
        buttonList.Add("TagAddIntersectionNode,parentTL,   normal,	160,-320,	2, 9,");
        buttonList.Add("TagErase,              parentTL,   normal,	 80,-400,	2, 5,");
        buttonList.Add("TagNNN,                parentTL,   normal,	 80,-400,	 1, 9,");
        buttonList.Add("TagSdent,              parentTL,   normal,	160,-400,	3, 8,");
        buttonList.Add("TagDialogArc,          parentTL,   normal,  80,-480, 1, 6,");
        buttonList.Add("TagStraightCommit,     parentTL,   normal, 160,-480, 1, 7,");
        buttonList.Add("TagBezierCommit,       parentTL,   normal,  80,-560, 2, 6,");
        buttonList.Add("TagArcBezierCorrect,   parentTL,   normal,  80,-560, 3, 9,");
        buttonList.Add("TagBezier2Commit,      parentTL,   normal, 160,-560, 2, 7,");
        buttonList.Add("TagSelectFree,         parentTL,    radio,	  0,-480,	  3, 7,");
        buttonList.Add("TagLBZoomOut,          parentTR,		normal,		0,	 0,	3, 0,");
        buttonList.Add("TagCameraU,            parentTR,   normal,	 80,	 0,	4, 0,");
        buttonList.Add("TagLBZoomIn,           parentTR,   normal,	160,	 0,	5, 0,");
        buttonList.Add("TagCameraL,            parentTR,   normal,		0, -80,	3, 1,");
        buttonList.Add("TagCameraD,            parentTR,   normal,	 80, -80,	4, 1,");
        buttonList.Add("TagCameraR,            parentTR,   normal,	160, -80,	5, 1,");
        buttonList.Add("TagCameraInit,         parentTR,   normal,		0,-160,	3, 2,");
        buttonList.Add("TagMarqueeZoom,				parentTR,		radio,	160,-160,	0, 6,");
        buttonList.Add("TagDialogResize,       parentTR,   normal,   0,-240, 4, 2,");
        buttonList.Add("TagMoveU,              parentTR,   normal,  80,-240, " + btnU);
        buttonList.Add("TagDialogRotate,       parentTR,   normal, 160,-240, 5, 2,");
        buttonList.Add("TagMoveL,              parentTR,   normal,   0,-320, " + btnL);
        buttonList.Add("TagMoveD,              parentTR,   normal,  80,-320, " + btnD);
        buttonList.Add("TagMoveR,              parentTR,   normal, 160,-320, " + btnR);
        buttonList.Add("TagMoveRate1U,         parentTR,   normal,		0,-415, " + btnRed);
        buttonList.Add("TagMoveRate2U,         parentTR,   normal,	 80,-415, " + btnRed);
        buttonList.Add("TagMoveRate3U,         parentTR,   normal,	160,-415, " + btnRed);
        buttonList.Add("TagMoveRate1D,         parentTR,   normal,		0,-495, " + btnBlue);
        buttonList.Add("TagMoveRate2D,         parentTR,   normal,	 80,-495, " + btnBlue);
        buttonList.Add("TagMoveRate3D,         parentTR,   normal,	160,-495, " + btnBlue);
        // The three toggle rows take their initial checked state from snapOn, nodeShowOn and
        // gridOn when the loop below builds them.
        buttonList.Add("TagSnapOnOff,          parentTR,		toggle,   0,-575, 3, 6,");
        buttonList.Add("TagNodeShowOnOff,      parentTR,		toggle,	 80,-575,	5, 6,");
        buttonList.Add("TagDialogSprite,       parentTR,   normal, 160,-575, 8, 0,");
        buttonList.Add("TagGridPitchDown,      parentTR,   normal,   0,-655, " + btnYellowRight);
        buttonList.Add("TagGridOnOff,          parentTR,		toggle,	 80,-655,	4, 6,");
        buttonList.Add("TagGridPitchUp,        parentTR,   normal, 160,-655, " + btnYellowLeft);
        buttonList.Add("TagNew,                parentFile, normal,		0,	 0,	6, 2,");
        buttonList.Add("TagLoad,               parentFile, normal,	 80,	 0,	7, 2,");
        buttonList.Add("TagSave,               parentFile, normal,	160,	 0,	8, 2,");
        buttonList.Add("TagDialogClose,    parentFile, normal,	240,	 0,	" + btnClose);
        buttonList.Add("TagUpLoad,             parentFile, normal,		0,-130,	7, 3,");
        buttonList.Add("TagIdPwShow,           parentFile, normal,	160,-130,	6, 1,");
        buttonList.Add("TagLink,               parentFile, normal,	240,-130,	6, 3,");
        buttonList.Add("TagDialogXOpt1,        parentOpt1, normal,	160,	 0,	" + btnClose);
        buttonList.Add("TagShowPass,           parentOpt1, normal,		0,-160,	7, 1,");
        buttonList.Add("TagIdPwCommit,         parentOpt1, normal,	160,-160,	" + btnOK);
        buttonList.Add("TagCopyPasteCancel,    parentTL6,  normal,	160,	 0,	" + btnClose);
        buttonList.Add("TagCopyPasteUp,        parentTL6,  normal,	 80, -80,	" + btnU);
        buttonList.Add("TagCopyPasteLeft,      parentTL6,  normal,	  0,-160,	" + btnL);
        buttonList.Add("TagCopyPasteRight,     parentTL6,  normal,	160,-160,	" + btnR);
        buttonList.Add("TagCopyPasteDown,      parentTL6,  normal,	 80,-160,	" + btnD);
        buttonList.Add("TagCopyPasteCommit,    parentTL6,  normal, 160,-415, " + btnOK);
        buttonList.Add("TagCopyPasteRate1U,    parentTL6,  normal,   0,-255, " + btnRed);
        buttonList.Add("TagCopyPasteRate1D,    parentTL6,  normal,   0,-335, " + btnBlue);
        buttonList.Add("TagCopyPasteRate2U,    parentTL6,  normal,  80,-255, " + btnRed);
        buttonList.Add("TagCopyPasteRate2D,    parentTL6,  normal,  80,-335, " + btnBlue);
        buttonList.Add("TagCopyPasteRate3U,    parentTL6,  normal, 160,-255, " + btnRed);
        buttonList.Add("TagCopyPasteRate3D,    parentTL6,  normal, 160,-335, " + btnBlue);
        buttonList.Add("TagColorPalette1,      parentOpt4, normal,	 40,-120,	" + btnRadioOff);	//色変更１
        buttonList.Add("TagColorPalette2,      parentOpt4, normal,	120,-120,	" + btnRadioOn);	//色変更２
        buttonList.Add("TagColorCancel,        parentOpt4, normal,	160,	 0,	" + btnClose);
        buttonList.Add("TagResizeCancel,       parentTR4,  normal, 160,	 0, " + btnClose);
        buttonList.Add("TagResizeCommit,       parentTR4,  normal, 160,-400, " + btnOK);
        buttonList.Add("TagSpriteCommit,       parentTR5,  normal, 160,-400, " + btnOK);
        buttonList.Add("TagSpriteHide,         parentTR5,  normal, 160,	 0, " + btnClose);
        buttonList.Add("TagSpriteLoad,         parentTR5,  normal,  80,-400,	  7, 2,");
        buttonList.Add("TagRotateCancel,       parentTR3,  normal, 160,   0, " + btnClose);
        buttonList.Add("TagRotateTurnTB,       parentTR3,  normal,  80,   0,	  7, 4,");
        buttonList.Add("TagRotateTurnLR,       parentTR3,  normal,  80, -80,	  6, 4,");
        buttonList.Add("TagRotateL90,          parentTR3,  normal,   0, -80,	  8, 5,");
        buttonList.Add("TagRotateR90,          parentTR3,  normal, 160, -80,	  9, 5,");
        buttonList.Add("TagRotateLeft,         parentTR3,  normal,   0,-360,	  8, 4,");
        buttonList.Add("TagRotateRight,        parentTR3,  normal, 160,-360,	  9, 4,");
        buttonList.Add("TagRotateRate1U,       parentTR3,  normal,   0,-200, " + btnRed);
        buttonList.Add("TagRotateRate1D,       parentTR3,  normal,   0,-280, " + btnBlue);
        buttonList.Add("TagRotateRate2U,       parentTR3,  normal,  80,-200, " + btnRed);
        buttonList.Add("TagRotateRate2D,       parentTR3,  normal,  80,-280, " + btnBlue);
        buttonList.Add("TagRotateRate3U,       parentTR3,  normal, 160,-200, " + btnRed);
        buttonList.Add("TagRotateRate3D,       parentTR3,  normal, 160,-280, " + btnBlue);
        buttonList.Add("TagRotateCommit,       parentTR3,  normal, 160,-480, " + btnOK);
        buttonList.Add("TagHorizontal,         parentTR3,  normal,  80,-480,   5, 3,");
        buttonList.Add("TagArcCancel,          parentTL4,  normal, 160,   0, " + btnClose);
        buttonList.Add("TagArc1U,              parentTL4,  normal,   0,-160, " + btnRed);
        buttonList.Add("TagArc1D,              parentTL4,  normal,   0,-240, " + btnBlue);
        buttonList.Add("TagArc2U,              parentTL4,  normal,  80,-160, " + btnRed);
        buttonList.Add("TagArc2D,              parentTL4,  normal,  80,-240, " + btnBlue);
        buttonList.Add("TagArc3U,              parentTL4,  normal, 160,-160, " + btnRed);
        buttonList.Add("TagArc3D,              parentTL4,  normal, 160,-240, " + btnBlue);
        buttonList.Add("TagArcCommit,          parentTL4,  normal, 160,-320,	1, 6,");
        buttonList.Add("TagAddArcNode,         parentTL4,  normal,   0,-320,	4, 9,");
        buttonList.Add("TagEraseCancel,        parentTL5,  normal, 160,   0, " + btnClose);
        buttonList.Add("TagErase1U,          parentTL5,  normal,   40,-160, " + btnRed);
        buttonList.Add("TagErase1D,          parentTL5,  normal,   40,-240, " + btnBlue);
        buttonList.Add("TagErase2U,           parentTL5,  normal,   120,-160, " + btnRed);
        buttonList.Add("TagErase2D,           parentTL5,  normal,   120,-240, " + btnBlue);
        buttonList.Add("TagEraseCommit,        parentTL5,  normal, 160,-320, " + btnOK);
        buttonList.Add("TagDentCancel,         parentTL3,  normal, 160,   0, " + btnClose);
        buttonList.Add("TagDentLength1U,             parentTL3,  normal,   0,-160, " + btnRed);
        buttonList.Add("TagDentLength1D,             parentTL3,  normal,   0,-240, " + btnBlue);
        buttonList.Add("TagDentLength2U,           parentTL3,  normal,  80,-160, " + btnRed);
        buttonList.Add("TagDentLength2D,           parentTL3,  normal,  80,-240, " + btnBlue);
        buttonList.Add("TagDentLength3U,           parentTL3,  normal, 160,-160, " + btnRed);
        buttonList.Add("TagDentLength3D,           parentTL3,  normal, 160,-240, " + btnBlue);
        buttonList.Add("TagDentDepth1U,            parentTL3,  normal,   0,-360, " + btnRed);
        buttonList.Add("TagDentDepth1D,              parentTL3,  normal,   0,-440, " + btnBlue);
        buttonList.Add("TagDentDepth2U,           parentTL3,  normal,  80,-360, " + btnRed);
        buttonList.Add("TagDentDepth2D,           parentTL3,  normal,  80,-440, " + btnBlue);
        buttonList.Add("TagDentDepth3U,           parentTL3,  normal, 160,-360, " + btnRed);
        buttonList.Add("TagDentDepth3D,           parentTL3,  normal, 160,-440, " + btnBlue);
        buttonList.Add("TagDentCommit,         parentTL3,  normal, 160,-520, " + btnOK);

        //ボタンを配置
        foreach (string btn in buttonList) {
            // Substring(0, 2) requires every non-empty row to be at least two characters long.
            if (!string.IsNullOrEmpty(btn) && !btn.Substring(0, 2).Equals("//")) {    //ダミーか空行はスキップ
                // Because each row ends with a comma, Split yields an extra empty last column that
                // is never read. Columns 5 and 6 always exist, either written out or supplied by
                // the btn* strings.
                string[] cols = btn.Split(',');
                string id = cols[0].Trim();
                // An unknown parent key throws KeyNotFoundException, and a non-integer x or y
                // makes int.Parse throw; either one ends the loop with only the buttons built so
                // far.
                Transform parent = parents[cols[1].Trim()];
                string type = cols[2].Trim();
                Vector3 position = new Vector3(int.Parse(cols[3].Trim()), int.Parse(cols[4].Trim()), 0f);
                Sprite sprite1 = GetSprite(src, cols[5].Trim(), cols[6].Trim());    //オン

                switch (type) {
                    case ButtonTypeNomal:
                        AddButton(id, sprite1, position, parent);
                        break;
                    case ButtonTypeToggle:
                        bool buttonChecked = false;
                        if (id.Equals(TagGridOnOff)) {
                            buttonChecked = gridOn;
                        }
                        if (id.Equals(TagSnapOnOff)) {
                            buttonChecked = snapOn;
                        }
                        if (id.Equals(TagNodeShowOnOff)) {
                            buttonChecked = nodeShowOn;
                        }
                        AddToggleButton(id, sprite1, position, parent, buttonChecked);
                        break;
                    case ButtonTypeRadio:
                        // Only TagNodeAdd starts checked, so node-add is the initially active
                        // radio tool. Every radio id is also recorded in radioButtons.
                        AddRadioButton(id, Panel_TL, sprite1, position, parent, id.Equals(TagNodeAdd));
                        radioButtons.Add(id);
                        break;
                    // Rows whose kind matches none of the three constants create no button.
                    default:
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Instantiates the button prefab, registers it in ButtonList under its id, and lets
    /// ButtonController.init place it under the parent with the sprite. The last init argument is
    /// true only for toggles.
    /// </summary>
    private GameObject AddButton(string buttonId, Sprite sprite, Vector3 position, Transform parent) {
        GameObject btn = Instantiate(ButttonPrefab);
        ButtonList.Add(buttonId, btn);
        ButtonController ctlBtn = btn.GetComponent<ButtonController>();
        ctlBtn.init(buttonId, sprite, position, parent, false);
        return btn;
    }
    /// <summary>
    /// Built like AddButton, but init is told this is a toggle and SetCheck then applies the
    /// starting state.
    /// </summary>
    private GameObject AddToggleButton(string buttonId, Sprite sprite1, Vector3 position, Transform parent, bool checkOn) {
        GameObject btn = Instantiate(ButttonPrefab);
        ButtonList.Add(buttonId, btn);
        ButtonController ctlBtn = btn.GetComponent<ButtonController>();
        ctlBtn.init(buttonId, sprite1, position, parent, true);
        ctlBtn.SetCheck(checkOn);
        return btn;
    }
    private GameObject AddRadioButton(string buttonId, string group, Sprite sprite1, Vector3 position, Transform parent, bool checkOn) {
        GameObject btn = Instantiate(ButttonPrefab);
        ButtonList.Add(buttonId, btn);
        ButtonController ctlBtn = btn.GetComponent<ButtonController>();
        ctlBtn.init(buttonId, sprite1, position, parent, false);
        ctlBtn.SetCheck(checkOn);
        return btn;
    }
    /// <summary>
    /// The first number picks the column, x = n × 64, and the second picks the row counted down
    /// from the top, y = (15 − n) × 64, because Unity's texture origin is bottom-left. For "3, 5"
    /// the rect starts at (192, 640); row 0 needs a texture at least 1024 pixels tall. The (0, 0)
    /// pivot anchors each sprite at its bottom-left corner.
    /// </summary>
    private Sprite GetSprite(Texture2D src, string column, string row) {
        int x = int.Parse(column) * 64;
        int y = (15 - int.Parse(row)) * 64;
        return Sprite.Create(src, new Rect(x, y, 64, 64),
                new Vector2(0f, 0f));
    }



    //---------------------------------------------------------------------------------座標表示
    private void MoveCamera(float x, float y) {
        // Depth always follows the current zoom level while x and y are free. The labels show each
        // coordinate rounded to a whole number.
        float z = zList[zIndex][0];
        main_camera.transform.position = new Vector3(x, y, z);
        textCameraPositionX.text = "X:" + x.ToString("0");
        textCameraPositionY.text = "Y:" + y.ToString("0");
        textCameraPositionZ.text = "Z:" + z.ToString("0");
    }
    private void InitCameraPosition() {
        // Level 10 is the fixed home zoom; the camera returns to the origin at that depth before
        // Redraw.
        zIndex = 10;
        MoveCamera(0f, 0f);
        Redraw();
    }
    private void MoveCameraShowAll() {
        List<GameObject> allNodeList = layer.GetAllNodes();
        // With no nodes there is nothing to frame, and GetTBLR would fail on an empty list, so the
        // view goes home instead.
        if (allNodeList.Count == 0) {
            InitCameraPosition();
        } else {
            float[] tblr = GetTBLR(allNodeList);
            // The centre is the bounding-box midpoint: nodes spanning x from -4 to 6 and y from -2
            // to 8 give centre (1, 3). The box's left-bottom corner (-4, -2) is then passed to
            // SetZoom.
            SetCenter(new Vector2(tblr[2] + (tblr[3] - tblr[2]) / 2, tblr[1] + (tblr[0] - tblr[1]) / 2));
            SetZoom(new Vector3(tblr[2], tblr[1], 0f));
        }
    }
    /// <summary>
    /// Returns the bounding-box size of the nodes' world positions, as right minus left and top
    /// minus bottom; a single node gives (0, 0).
    /// </summary>
    private Vector2 GetWidthHeight(List<GameObject> nodes) {
        float[] tblr = GetTBLR(nodes);
        return new Vector2(tblr[3] - tblr[2], tblr[0] - tblr[1]);
    }
    /// <summary>
    /// Seeds all four bounds from the first node, so the list must hold at least one node; an empty
    /// list throws ArgumentOutOfRangeException. The result is ordered top, bottom, left, right.
    /// </summary>
    private float[] GetTBLR(List<GameObject> nodes) {
        float[] tblr = new float[4];
        float top = nodes[0].transform.position.y;
        float bottom = nodes[0].transform.position.y;
        float left = nodes[0].transform.position.x;
        float right = nodes[0].transform.position.x;
        foreach (GameObject node in nodes) {
            if (node.transform.position.y < bottom) {
                bottom = node.transform.position.y;
            }
            if (node.transform.position.x < left) {
                left = node.transform.position.x;
            }
            if (top < node.transform.position.y) {
                top = node.transform.position.y;
            }
            if (right < node.transform.position.x) {
                right = node.transform.position.x;
            }
        }
        tblr[0] = top;
        tblr[1] = bottom;
        tblr[2] = left;
        tblr[3] = right;
        return tblr;
    }
    private void MaZoom() {
        // This is the world distance between the drag's start and end points.
        float distance = Vector3.Distance(rectStartPosition, rectEndPosition);
        bool zoomnable = 0.5f < distance;   //短い矩形はやめておく

        //マーカー中心座標、
        Vector3 clickedPositionStart = unprojectMousePosition(new Vector2(
            (inputStartPositionDisplay.x + inputEndPositionDisplay.x) / 2f, (inputStartPositionDisplay.y + inputEndPositionDisplay.y) / 2f));

        // The view is recentred on the drag's screen midpoint even when the box is too short to
        // zoom, so a short drag acts as a pan.
        SetCenter(clickedPositionStart);

        if (zoomnable) {
            float MaYmin = rectStartPosition.y;
            float MaYmax = rectEndPosition.y;
            // SortValue leaves the smaller value in its first argument. MaYmax is passed first, so
            // afterwards it holds the lower y: start y 3 and end y 1 leave MaYmax 1 and MaYmin 3.
            SortValue(ref MaYmax, ref MaYmin);

            float MaXmin = rectStartPosition.x;
            float MaXmax = rectEndPosition.x;
            SortValue(ref MaXmin, ref MaXmax);

            // Together MaXmin and MaYmax form the box's bottom-left corner, which SetZoom zooms
            // toward.
            SetZoom(new Vector3(MaXmin, MaYmax, 0f));
        }
    }
    /// <summary>
    /// カメラ中心を対象乗っける
    /// </summary>
    private void SetCenter(Vector3 worldTargetCenter) {
        // Steps the camera in y until the screen centre lies within 0.15 of the target, then does
        // the same in x. Each MaZoomXY call moves 0.1 units, and the whole recentring runs
        // synchronously inside this call.
        while (!MaZoomXY(worldTargetCenter, false)) {
            ;
        }
        while (!MaZoomXY(worldTargetCenter, true)) {
            ;
        }
    }
    private bool MaZoomXY(Vector3 worldTarget, bool yoko) {
        float scrollSpeed = 0.1f;
        bool loop = false;

        // Screen.width / 2 is integer division, so on odd screen sizes the centre pixel is rounded
        // down before unprojectMousePosition maps it to world space.
        Vector3 clickedPosition = unprojectMousePosition(new Vector2(Mathf.FloorToInt(Screen.width / 2), Mathf.FloorToInt(Screen.height / 2)));    //画面中心のワールド座標
        if (yoko) {
            // The 0.15 tolerance band is wider than one 0.1 step, so a step cannot jump over it:
            // an offset of 0.32 becomes 0.22, then 0.12, and stops there.
            if (Mathf.Abs(clickedPosition.x - worldTarget.x) < (scrollSpeed * 1.5f)) {
                loop = true;
            } else if (clickedPosition.x < worldTarget.x) {
                // Translate moves along the camera's local axes.
                main_camera.transform.Translate(new Vector3(scrollSpeed, 0f, 0f));
            } else {
                main_camera.transform.Translate(new Vector3(-scrollSpeed, 0f, 0f));
            }
        } else {
            if (Mathf.Abs(clickedPosition.y - worldTarget.y) < (scrollSpeed * 1.5f)) {
                loop = true;
            } else if (clickedPosition.y < worldTarget.y) {
                main_camera.transform.Translate(new Vector3(0f, scrollSpeed, 0f));
            } else {
                main_camera.transform.Translate(new Vector3(0f, -scrollSpeed, 0f));
            }
        }
        return loop;
    }
    /// <summary>
    /// 対象にズームインする
    /// </summary>
    private void SetZoom(Vector3 bottomLeft) {
        // Always starts from zoom level 0 and applies its depth before probing, so the search
        // begins at the same end of zList every time.
        zIndex = 0;
        MoveCamera(main_camera.transform.position.x, main_camera.transform.position.y);

        while (true) {
            // Screen pixel (panelWidth + 1, 1) is the probed bottom-left point; its world position
            // shifts each time ZoomCamera changes the depth.
            Vector3 clickedPositionBottomLeft = unprojectMousePosition(new Vector2(panelWidth + 1, 1f)); //左下のワールド座標

            // Stops at the first level where that point lies left of and below the target corner,
            // or at the last level of zList, so the loop always ends.
            if (clickedPositionBottomLeft.x < bottomLeft.x && clickedPositionBottomLeft.y < bottomLeft.y || zIndex + 1 == zList.Count) {
                break;
            } else {
                ZoomCamera(1f);
            }
        }
    }
    /// <summary>
    /// Swaps so that the first argument ends no larger than the second; equal values are left
    /// untouched.
    /// </summary>
    private void SortValue(ref float min, ref float max) {
        if (max < min) {
            float temp = max;
            max = min;
            min = temp;
        }
    }



    //---------------------------------------------------------------------------------ズーム
    private void ZoomCamera(float clickedDirKey_z) {
        // Only exactly -1 or 1 changes the level, and zIndex stays within 0..zList.Count-1. Any
        // other value, or a step past either end, just reapplies the current depth.
        if (clickedDirKey_z == -1f && 0 < zIndex) {
            //もっとズームアウト
            zIndex--;
        }
        if (clickedDirKey_z == 1f && zIndex < zList.Count - 1) {
            //もっとズームイン
            zIndex++;
        }
        MoveCamera(main_camera.transform.position.x, main_camera.transform.position.y);
    }



    //---------------------------------------------------------クリック
    private GameObject GetClickingNode(Vector3 clickedPosition) {
        // Collects every node across layer.Paths whose hit box contains the click, in path order.
        List<GameObject> tgt = new List<GameObject>();
        foreach (PathCS path in layer.Paths) {
            foreach (GameObject node in path.Nodes) {
                if (IsNodeIn(clickedPosition, node)) {
                    tgt.Add(node);
                }
            }
            // Nodes of the paths in each bezierList are hit-tested only in rectangle-select mode;
            // in other modes only a path's own nodes can be picked.
            if (editMode == EDIT_MODE.RECT_SELECT_MODE) {
                foreach (KeyValuePair<GameObject, PathCS> bz in path.bezierList) {
                    foreach (GameObject node in bz.Value.Nodes) {
                        if (IsNodeIn(clickedPosition, node)) {
                            tgt.Add(node);
                        }
                    }
                }
            }
        }
        int count = tgt.Count;

        if (count == 0) {
            return null;
        } else if (count == 1) {
            return tgt[0];
        } else {
            // When several nodes overlap, repeated clicks cycle through them; with no current
            // clickingNode the first hit wins.
            if (clickingNode == null) {
                return tgt[0];
            }
            // i ends as the 1-based position of clickingNode, which is also the index of the hit
            // after it. With three hits and clickingNode at tgt[1], i is 2 and tgt[2] is returned.
            // If clickingNode is tgt[2], tgt[0] is returned; if it is not among the hits, i
            // reaches count and tgt[0] is returned.
            int i = 0;
            foreach (GameObject node in tgt) {
                i++;
                if (node == clickingNode) {
                    if (i == count) {
                        return tgt[0];
                    }
                    break;
                }
            }
            if (i < count) {
                return tgt[i];
            } else {
                return tgt[0];
            }
        }
    }
    private bool IsNodeIn(Vector3 clickedPosition, GameObject node) {
        // The hit box is a square centred on the node with half-width equal to the node's x scale,
        // so the picking area follows the marker size. Its corners go to IsRectIn as top-right,
        // then bottom-left.
        float vectorLineLenth = node.transform.localScale.x;
        if (IsRectIn(new Vector3(node.transform.position.x + vectorLineLenth,
                node.transform.position.y + vectorLineLenth,
                0f), new Vector3(
                node.transform.position.x - vectorLineLenth,
                node.transform.position.y - vectorLineLenth,
                0f), clickedPosition)) {
            return true;
        }
        return false;
    }
    private GameObject AddFhbNode(GameObject targetNode, Vector3 position) {
        // When the target is not the end node, reversing the node list turns a start node into the
        // end, so AddPathNode appends next to the clicked end. The path's node order stays
        // reversed afterward.
        PathCS path = targetNode.GetComponent<NodeCS>().Path;
        if (path.GetEndNode() != targetNode) {
            path.ReverseNodeList();
        }
        return path.AddPathNode(position);
    }



    //---------------------------------------------------------移動
    private void MovePosition(Vector3 moveXY, bool dirKey) {
        List<GameObject> nodes;
        // Every selected node in GetAllPaths is moved by moveXY. For paths flagged IsHandle, the
        // partner handle is updated after each move.
        foreach (PathCS path in layer.GetAllPaths()) {
            nodes = path.Nodes;
            foreach (GameObject node in nodes) {
                if (path.IsSelectedNode(node)) {
                    MoveNode(node, moveXY, dirKey);
                    if (path.IsHandle) {
                        MoveHandle(node);
                    }
                }
            }
        }
    }
    /// <summary>
    /// ２次ベジェの場合に使用する
    /// </summary>
    private void MoveHandle(GameObject handleNode) {
        // Partner handles are adjusted only while GetOnlyOneSelectedNode returns a node; otherwise
        // each handle moves on its own.
        if (layer.GetOnlyOneSelectedNode() != null) {
            GameObject anchorNode = handleNode.GetComponent<NodeCS>().Path.GetAnchor(handleNode);
            PathCS parentPath = anchorNode.GetComponent<NodeCS>().Path;
            // Only anchors of a quadratic pair (IsB2Node) keep their two handles tied. Whichever
            // handle moved, the other is set from ComCs.GetDiagonalPosition of the anchor and the
            // moved handle.
            if (parentPath.IsB2Node(anchorNode)) {
                List<GameObject> handleNodes = parentPath.GetHandleNodes(anchorNode);
                if (handleNodes[0] == handleNode) {
                    handleNodes[1].transform.position = ComCs.GetDiagonalPosition(anchorNode, handleNode);
                } else {
                    handleNodes[0].transform.position = ComCs.GetDiagonalPosition(anchorNode, handleNode);
                }
            }
        }
    }
    private void MoveNode(GameObject node, Vector3 moveXY, bool dirKey) {
        NodeCS nodeCs = node.GetComponent<NodeCS>();
        PathCS path = nodeCs.Path;

        //当たり判定のために、先にドラッグ中のノード・ハンドル、スマートノード等を選択しなければならない
        if (dirKey) {
            path.SetSelectNode(node, true);
            path.SetSelectHandle(node, true);
        }

        nodeCs.SetNewPosition(moveXY);

        // With dirKey the node and its handle are selected again after the move as well; without
        // dirKey the selection is left as it was.
        if (dirKey) {
            path.SetSelectNode(node, true);
            path.SetSelectHandle(node, true);
        }
    }



    //---------------------------------------------------------------------------------スナップ
    private float GetMinGridRate() {
        //最小グリッドピッチ
        float minGrid = (float)gridPitch;
        // Fine pitches are coarsened when the current level's third zList value exceeds the pitch.
        // A pitch of 2 or less is multiplied by 5 and one of 3 or 4 by 2, so pitch 2 snaps at 10
        // and pitch 3 at 6; pitches above 4 never change.
        if (minGrid < zList[zIndex][2]) {
            if (minGrid <= 2f) {
                minGrid *= 5f;
            } else if (minGrid <= 4f) {
                minGrid *= 2f;
            }
        }
        return minGrid;
    }
    private GameObject GetNodeSnap(Vector3 position, GameObject arg) {
        GameObject snapNode = null;
        float distance = 100000f;
        float minDistance = 100000f;
        foreach (PathCS path in layer.Paths) {
            foreach (GameObject node in path.Nodes) {
                if (arg != node && !node.GetComponent<NodeCS>().IsSelected) {
                    distance = Vector3.Distance(node.transform.position, position);
                    // Only nodes closer than 0.5 world units count, and the nearest one wins. The
                    // node arg and every selected node are excluded, and null is returned when
                    // none qualifies.
                    if (distance < 0.5f && distance < minDistance) {
                        minDistance = distance;
                        snapNode = node;
                    }
                }
            }
        }
        return snapNode;
    }
    /// <summary>
    /// スナップ
    /// </summary>
    private Vector3 snapPosition(Vector3 src, bool isHandle) {
        // The two-argument Vector3 constructor sets z to 0, so snapped points always lie on the z
        // = 0 plane.
        return new Vector3(
            snapValue(src.x, isHandle),
            snapValue(src.y, isHandle));
    }
    private float snapValue(float value, bool isHandle) {
        float minGrid = GetMinGridRate();
        // Handles, and everything while snap is off, use snapRateOff as the grid; only non-handle
        // points with snap on use the coarsened pitch.
        float grid = snapOn && !isHandle ? minGrid : snapRateOff;
        int wholeNumber = Mathf.FloorToInt(value / grid);
        // Rounds to the nearest grid multiple, with halves going up, computing the remainder in
        // decimal. With grid 5, value 7.6 floors to 1 with remainder 2.6 ≥ 2.5, giving 10. Value
        // -3 floors to -1 with remainder 2 < 2.5, giving -5.
        decimal ketsu = (decimal)value - ((decimal)wholeNumber * (decimal)grid);
        if ((decimal)grid / 2 <= ketsu) {
            wholeNumber++;
        }
        return wholeNumber * grid;
    }
    private bool IsConcat(GameObject node_1, GameObject node_2) {
        // Two nodes may join only if both exist and differ, neither is a corner, and they lie on
        // different paths or on one path of at least four nodes.
        if (node_1 != null && node_2 != null && node_1 != node_2) {
            //最初のノードはコーナーでは困る
            PathCS parent_1 = node_1.GetComponent<NodeCS>().Path;
            PathCS parent_2 = node_2.GetComponent<NodeCS>().Path;
            if (!(parent_1.IsCorner(node_1) || parent_2.IsCorner(node_2))) {
                //サブパスの2ノードを繋ぐのはもちろんだめ＞同じパス
                if (parent_1 != parent_2) {
                    return true;
                } else {
                    //同じパスの繋ぐなら、３ノード以上なくてはならない
                    if (3 < parent_1.Nodes.Count) {
                        return true;
                    }
                }
            }
        }
        return false;
    }




    //---------------------------------------------------------------------------------通信
    private IEnumerator Post() {
        // Without reachability no request is sent: postRet becomes non, the ID/password button is
        // disabled, and the offline dialog opens in ALONE mode.
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            SetEnabled(TagIdPwShow, Unlock);
            // postRet stays wait and postResponse stays empty until the request finishes, so
            // anything reading these fields sees the outcome only after the yield returns.
            postRet = POST_RET.wait;
            postResponse = "";
            using (var www = UnityWebRequest.Post(postUlr, wwwFormN)) {
                yield return www.SendWebRequest();
                // On a network or HTTP error the form in wwwFormN is cleared, so a later Post
                // needs a newly built form; the error text only goes to the log.
                if (www.isNetworkError || www.isHttpError) {
                    Debug.Log(www.error);
                    postRet = POST_RET.failure;
                    wwwFormN = null;
                } else {
                    // The response body is kept as text for whatever reads postResponse once
                    // postRet is success.
                    postResponse = www.downloadHandler.text;
                    postRet = POST_RET.success;
                }
            }
        } else {
            postRet = POST_RET.non;
            SetEnabled(TagIdPwShow, false);
            ShowOffLineFileDialog(OFFLINE_MODE.ALONE);
        }
    }
}
