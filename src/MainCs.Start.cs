/*
 * Runs once when Unity calls Start on this component, in a fixed order because later steps read
 * what earlier ones build. Shared lookups come first: the edit-mode button tags, the static colour
 * table in ComCs, the line drawer and the z table, along with the hidden underlay sprite and empty
 * Vectrosity lines. UI references are then found by tag and by name paths under the canvases, and
 * panels, linked input/slider pairs and toggles are wired to this instance. Saved PlayerPrefs
 * values are applied after NewButton, ChangeMode and NewBoard, and button states are set last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

public partial class MainCs : MonoBehaviour {

    /// <summary>
    /// The scene must contain objects tagged "canvasRoot" and "MainCamera". FindGameObjectWithTag
    /// returns null when no object has the tag, so the canvas lookup below would throw a
    /// NullReferenceException.
    /// </summary>
    void Start () {
        // ロック
        Unlock = PlayerPrefs.GetInt(PpfKey_Unlock, -1) == 1;
        // 下絵スプライト
        bgSprite = Instantiate(ImagePrefab);
        // The underlay sprite is built from the bundled texture and then deactivated, so it exists
        // but stays hidden until it is shown again. The texture reference is null if the resource
        // is missing, because the cast uses "as".
        bgSprite.transform.position = new Vector3(0, 0, 0);
        bgSprite.name = "bgsprite";
        Texture2D tmppng = Resources.Load("Sprite/initsprite", typeof(Texture2D)) as Texture2D;
        ShowSprite(tmppng);
        bgSprite.SetActive(false);
        //　モードボタン、表示テキスト
        modeText.Add(EDIT_MODE.NODE_ADD_MODE, TagNodeAdd);
        modeText.Add(EDIT_MODE.PATH_SELECT_MODE, TagSelectPath);
        modeText.Add(EDIT_MODE.RECT_SELECT_MODE, TagSelectRect);
        modeText.Add(EDIT_MODE.FREE_SELECT_MODE, TagSelectFree);
        modeText.Add(EDIT_MODE.MARQUEEZOOM_MODE, TagMarqueeZoom);
        modeText.Add(EDIT_MODE.SEGMENT_DRAW_MODE, TagSegmentDraw);
        modeText.Add(EDIT_MODE.SQUARE_MODE, TagSquare);

        // The float is rounded to three decimals as text and then read back as a decimal. For
        // example, 0.1234 becomes "0.123" and then 0.123m.
        keyMoveMin = decimal.Parse(snapRateOff.ToString("0.000"));

        Input.multiTouchEnabled = true;

        // Marks a time one second after startup, measured on Unity's game clock.
        nextTime = Time.time + 1;

        // 色登録
        ComCs.colors = new Dictionary<ComCs.COLORS, Color>();
        ComCs.colors.Add(ComCs.COLORS.Node1, Color.yellow);
        ComCs.colors.Add(ComCs.COLORS.SelectedNode, Color.green);
        ComCs.colors.Add(ComCs.COLORS.ClickingNode, Color.red);
        ComCs.colors.Add(ComCs.COLORS.Pallette1, Color.red);
        ComCs.colors.Add(ComCs.COLORS.Pallette2, Color.blue);
        ComCs.colors.Add(ComCs.COLORS.SelectedPath, Color.yellow);
        ComCs.colors.Add(ComCs.COLORS.SelectedSegment, Color.green);
        ComCs.colors.Add(ComCs.COLORS.GridLine, Color.white);
        ComCs.colors.Add(ComCs.COLORS.GridDotWhite, Color.white);
        ComCs.colors.Add(ComCs.COLORS.GridDotGray, Color.gray);
        ComCs.colors.Add(ComCs.COLORS.Keisen, Color.yellow);
        ComCs.colors.Add(ComCs.COLORS.Suport, Color.gray);
        ComCs.colors.Add(ComCs.COLORS.BeginNode, Color.white);

        // 線分クラス
        lineDrawer = new LineDrawer(halfWidth, halfHeight);

        // グリッド描画オブジェクト
        gridDotS = new VectorLine("gridDotS", new List<Vector3>(), 2, LineType.Points);
        gridDotM = new VectorLine("gridDotM", new List<Vector3>(), 4, LineType.Points);
        freeLines = new VectorLine("freeLines", new List<Vector3>(), 2, LineType.Points);

        // 指範囲描画オブジェクト
        rectLines = VectorLine.SetLine3D(ComCs.colors[ComCs.COLORS.Pallette1], Vector3.zero, Vector3.zero);
        rectLines.points3.Clear();
        rectLines.Draw3D();

        // 線描画オブジェクト
        freeLines = VectorLine.SetLine3D(ComCs.colors[ComCs.COLORS.Pallette1], Vector3.zero, Vector3.zero);
        freeLines.points3.Clear();
        freeLines.Draw3D();

        // 部材群作成
        layer = new Layer(lineDrawer, ShperePrefab);

        // z座標テーブル作成
        zList.Add(0, new float[] { -4.000f, 1f, 1f });
        zList.Add(1, new float[] { -5.000f, 1f, 1f });
        zList.Add(2, new float[] { -6.000f, 1f, 1f });
        zList.Add(3, new float[] { -7.000f, 1f, 1f });
        zList.Add(4, new float[] { -8.000f, 1f, 1f });
        zList.Add(5, new float[] { -9.000f, 1f, 1f });
        zList.Add(6, new float[] { -10.000f, 1f, 1f });
        zList.Add(7, new float[] { -15.000f, 1f, 1f });
        zList.Add(8, new float[] { -20.000f, 5f, 1f });
        zList.Add(9, new float[] { -30.000f, 10f, 1f });
        zList.Add(10, new float[] { -40.000f, 10f, 1f });
        zList.Add(11, new float[] { -50.000f, 10f, 1f });
        zList.Add(12, new float[] { -70.000f, 10f, 1f });
        zList.Add(13, new float[] { -90.000f, 10f, 1f });
        zList.Add(14, new float[] { -110.000f, 20f, 2f });
        zList.Add(15, new float[] { -130.000f, 20f, 2f });
        zList.Add(16, new float[] { -150.000f, 20f, 5f });
        zList.Add(17, new float[] { -170.000f, 20f, 5f });
        zList.Add(18, new float[] { -190.000f, 20f, 5f });
        zList.Add(19, new float[] { -210.000f, 20f, 5f });
        zList.Add(20, new float[] { -230.000f, 20f, 5f });
        zList.Add(21, new float[] { -250.000f, 20f, 10f });
        zList.Add(22, new float[] { -270.000f, 20f, 10f });
        zList.Add(23, new float[] { -290.000f, 20f, 10f });
        zList.Add(24, new float[] { -310.000f, 20f, 10f });

        // 数値表示テキスト取得
        canvasRoot = GameObject.FindGameObjectWithTag("canvasRoot").GetComponent<Canvas>();
        main_camera = GameObject.FindGameObjectWithTag("MainCamera");
        // The path array is searched in order under the canvas. The "as" cast leaves the field
        // null if the found component is not a Text.
        textCameraPositionX = ComCs.GetFindCompornent(canvasRoot.transform, new string[] { "Panel_TR", "TextCameraPositionX" }, "Text") as Text;
        textCameraPositionY = ComCs.GetFindCompornent(canvasRoot.transform, new string[] { "Panel_TR", "TextCameraPositionY" }, "Text") as Text;
        textCameraPositionZ = ComCs.GetFindCompornent(canvasRoot.transform, new string[] { "Panel_TR", "TextCameraPositionZ" }, "Text") as Text;
        ButtonFocus = ComCs.GetFindCompornent(canvasRoot.transform, "Button_Focus", "Button") as Button;

        // ポップアップパネル
        AddPanel(Panel_TL);
        AddPanel(Panel_TL2);
        AddPanel(Panel_TL3);
        AddPanel(Panel_TL4);
        AddPanel(Panel_TL5);
        AddPanel(Panel_TL6);
        AddPanel(Panel_TL7);
        AddPanel(Panel_TR);
        AddPanel(Panel_TR2);
        AddPanel(Panel_TR3);
        AddPanel(Panel_TR4);
        AddPanel(Panel_TR5);

        foreach (var obj in panelList){
            obj.Value.Init(panelWidth / 2);
        }

        // Panel_TL and Panel_TR are the only registered panels that are not hidden here.
        panelList[Panel_TL2].HidePanel();
        panelList[Panel_TL3].HidePanel();
        panelList[Panel_TL4].HidePanel();
        panelList[Panel_TL5].HidePanel();
        panelList[Panel_TL6].HidePanel();
        panelList[Panel_TL7].HidePanel();
        panelList[Panel_TR2].HidePanel();
        panelList[Panel_TR3].HidePanel();
        panelList[Panel_TR4].HidePanel();
        panelList[Panel_TR5].HidePanel();
        
        // 数値表示用テキスト
        // 左
        textA = ComCs.GetFindCompornent(canvasRoot.transform, "TextA", "Text") as Text;
        // Clears the left-hand readouts so that nothing shows until a value is written to them.
        textA.text = "";
        textB = ComCs.GetFindCompornent(canvasRoot.transform, "TextB", "Text") as Text;
        textB.text = "";
        // 右上
        textMoveRate = GetText(new string[] { Panel_TR, "TextMoveRate" });
        textGridPitch = GetText(new string[] { Panel_TR, "TextGridPitch" });
        textRotateRate = GetText(new string[] { Panel_TR3, "TextRotateRate" });
        textHorizontalRotate = GetText(new string[] { Panel_TR3, "TextHorizontalRotate" });
        textDentLength = GetText(new string[] { Panel_TL3, "TextDentLength" });
        textDentDepth = GetText(new string[] { Panel_TL3, "TextDentDepth" });
        textArc = GetText(new string[] { Panel_TL4, "TextArc" });
        textArcMax = GetText(new string[] { Panel_TL4, "TextArcMax" });
        textErase = GetText(new string[] { Panel_TL5, "TextErase" });
        textCopyPasteRate = GetText(new string[] { Panel_TL6, "TextCopyPasteRate" });
        textFhbProgress = GetText(new string[] { Panel_TL7, "TextFhbProgress" });
        textFhbTolerance = GetText(new string[] { Panel_TL7, "TextFhbTolerance" });
        textFhbInterval = GetText(new string[] { Panel_TL7, "TextFhbInterval" });

        // メール・パスパネル
        canvasOption1 = GetCanvas("CanvasOption1");
        RectTransform canvasOption1Panel_D1 = ComCs.GetRectTransform(canvasOption1.transform, "Panel_D1");

        inputMail = ComCs.GetFindCompornent(canvasOption1Panel_D1, "inputFieldMail", "InputField") as InputField;
        inputPass = ComCs.GetFindCompornent(canvasOption1Panel_D1, "inputFieldPass", "InputField") as InputField;
        // GetString with no default returns an empty string, so both fields start blank when no
        // account has been saved.
        inputMail.text = PlayerPrefs.GetString(PpfKey_UserMail);
        inputPass.text = GetSavedPass();

        // オプションパネル
        // やり直しオプションパネル
        canvasOption2 = GetCanvas("CanvasOption2");
        // アップロードオプションパネル
        canvasOption3 = GetCanvas("CanvasOption3");
        // ダウンロードオプションパネル
        canvasOption4 = GetCanvas("CanvasOption4");

        //　スケーリングinput
        textVertical = GetText(new string[] { Panel_TR4, "textVertical" });
        textHorizontal = GetText(new string[] { Panel_TR4, "textHorizontal" });
        inputWidth = GetInputField(Panel_TR4, "inputWidth");
        inputHeight = GetInputField(Panel_TR4, "inputHeight");
        sliderHorizontal = GetSlider(Panel_TR4, "sliderHorizontal");
        sliderVertical = GetSlider(Panel_TR4, "sliderVertical");
        // Each input and slider pair is linked in both directions. The input receives its slider,
        // and the slider receives this instance, the input and the RESIZE type. The default "100"
        // values are written after the pairs are linked.
        inputWidth.GetComponent<InputFieldSliderCs>().InitInput(sliderHorizontal);
        inputHeight.GetComponent<InputFieldSliderCs>().InitInput(sliderVertical);
        sliderHorizontal.GetComponent<InputFieldSliderCs>().InitSlider(this, inputWidth, InputFieldSliderCs.SLIDER_TYPE.RESIZE);
        sliderVertical.GetComponent<InputFieldSliderCs>().InitSlider(this, inputHeight, InputFieldSliderCs.SLIDER_TYPE.RESIZE);
        inputWidth.text = "100";
        inputHeight.text = "100";
        toggleResize = GetToggle(Panel_TR4, "toggleResize");
        // The resize toggle is initialised with this instance and then starts off. The dent toggle
        // below is switched on before it is initialised.
        toggleResize.GetComponent<ToggleController>().Init(this, ToggleController.TOGGLE_TYPE.RESIZE);
        toggleResize.isOn = false;

        toggleDent = GetToggle(Panel_TL3, "ToggleDent");
        toggleDent.isOn = true;
        toggleDent.GetComponent<ToggleController>().Init(this, ToggleController.TOGGLE_TYPE.DENT);

        // ファイルパネル
        canvasFile = GetCanvas("CanvasFile");
        // The message text, memo field, list view and scrollbar are all found under the file
        // canvas's Panel_D1.
        panelFileRect = ComCs.GetRectTransform(canvasFile.transform, "Panel_D1");
        textMessage = ComCs.GetFindCompornent(panelFileRect, "TextMessage", "Text") as Text;
        inputMemo = ComCs.GetFindCompornent(panelFileRect, "inputFieldMemo", "InputField") as InputField;
        inputMemo.gameObject.AddComponent<InputMemo>();
        textFileRect = ComCs.GetRectTransform(panelFileRect.transform, "inputFieldMemo");
        gridFileRect = ComCs.GetRectTransform(panelFileRect.transform, "SvgDataView");
        downLoadList = gridFileRect.gameObject.GetComponent<ListViewController>();
        downLoadList.itemRect = ComCs.GetRectTransform(gridFileRect.transform, "Viewport/Content");
        vScrollbarFileRect = ComCs.GetRectTransform(gridFileRect.transform, "vScrollbar");

        //　下絵
        inputSpriteSize = GetInputField(Panel_TR5, "inputSpriteSize");
        sliderSpriteSize = GetSlider(Panel_TR5, "sliderSpriteSize");
        inputSpriteSize.GetComponent<InputFieldSliderCs>().InitInput(sliderSpriteSize);
        // The sprite-size pair is wired like the resize pair but uses the SPRITE slider type, so
        // it controls the underlay size.
        sliderSpriteSize.GetComponent<InputFieldSliderCs>().InitSlider(this, inputSpriteSize, InputFieldSliderCs.SLIDER_TYPE.SPRITE);
        inputSpriteSize.text = "100";

        // グリッド・吸着・ノード表示
        gridOn = OnState.Equals(PlayerPrefs.GetString(PpfKey_GridOn, OnState));
        snapOn = OnState.Equals(PlayerPrefs.GetString(PpfKey_SnapOn, OnState));
        nodeShowOn = OnState.Equals(PlayerPrefs.GetString(PpfKey_NodeShowOn, OnState));

        // ボタン作成
        NewButton();
        //　モードの初期値
        ChangeMode(EDIT_MODE.NODE_ADD_MODE);
        //　数値の初期値
        NewBoard();
        // An empty string means nothing is saved, so a fallback is used. Move rate, rotate rate,
        // radius and grid pitch fall back to "1". Erase length and the dent values fall back to
        // zero, written with the current culture's decimal separator.
        string moveRate = PlayerPrefs.GetString(PpfKey_MoveRate);
        if (moveRate.Equals("")) {
            moveRate = "1";
        }
        string rotateRate = PlayerPrefs.GetString(PpfKey_RotateRate);
        if (rotateRate.Equals("")) {
            rotateRate = "1";
        }
        // 未登録
        string sizeRate = PlayerPrefs.GetString(PpfKey_SizeRate);
        if (sizeRate.Equals("")) {
            sizeRate = "1";
        }
        string radius = PlayerPrefs.GetString(PpfKey_Radius);
        if (radius.Equals("")) {
            radius = "1";
        }
        string gridPitch = PlayerPrefs.GetString(PpfKey_GridPitch);
        if (gridPitch.Equals("")) {
            gridPitch = "1";
        }
        string eraseLength = PlayerPrefs.GetString(PpfKey_EraseLength);
        if (eraseLength.Equals("")) {
            eraseLength = 0.0m.ToString();
        }
        string dentLength = PlayerPrefs.GetString(PpfKey_DentLength);
        if (dentLength.Equals("")) {
            dentLength = 0.0m.ToString();
        }
        string dentDepth = PlayerPrefs.GetString(PpfKey_DentDepth);
        if (dentDepth.Equals("")) {
            dentDepth = 0.0m.ToString();
        }
        // decimal.Parse uses the current culture, like the zero fallbacks above, and it throws a
        // FormatException on a malformed stored value. With nothing saved, for example, the move
        // rate becomes 1m. The copy-paste rate is always reset to 1.0 and is not read from
        // storage.
        SetMoveRateValue(decimal.Parse(moveRate));
        SetRotateRateValue(decimal.Parse(rotateRate));
        arcRadius = decimal.Parse(radius);
        SetGridPitchValue(decimal.Parse(gridPitch));
        this.eraseLength = decimal.Parse(eraseLength);
        this.dentLength = decimal.Parse(dentLength);
        this.dentDepth = decimal.Parse(dentDepth);
        SetCopyPasteRateValue(1.0m);

        //　線分色初期値
        ChangeColorPalette(PlayerPrefs.GetString(PpfKey_selectedColor, TagColorChange1));

        // ボタンの遷移状態を初期状態にする
        SetButtonEnabled();

        // ボタン押下不許可（初期）
        SetEnabled(TagUndo, false);
        SetEnabled(TagRedo, false);
        SetEnabled(TagTest, false);
        SetEnabled(TagSelectFree, false);
        SetEnabled(TagSelectedCancel, false);
    }
}
