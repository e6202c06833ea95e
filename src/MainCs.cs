/*
 * Declares the editor's shared state and small lookup helpers: the current edit mode, handles to
 * canvases, texts, inputs, sliders and toggles, string tags that name buttons, PPF keys, server
 * endpoints and drawing constants. The Get helpers all search under canvasRoot through
 * ComCs.GetFindCompornent, passing one or more names and a component type name, then cast the
 * result with "as", so canvasRoot must be assigned before any of them run. KeyInput turns a held
 * key into a button tag by writing ClickedTag and clearing shortCutKey, but only while that
 * button's GameObject is itself active.
 */
using UnityEngine;
using Vectrosity;
using UnityEngine.UI;
using UnityEngine.Networking;

public partial class MainCs : MonoBehaviour
{

    /// <summary>
    /// Starts false on every launch, so any unlocked state has to be set at runtime.
    /// </summary>
    bool Unlock = false;

    /// <summary>
    /// Public fields on a MonoBehaviour are serialized, so these three prefabs are expected to be
    /// assigned in the Unity Inspector rather than in code.
    /// </summary>
    public GameObject ButttonPrefab;
    public GameObject ShperePrefab;
    public GameObject ImagePrefab;

    GameObject bgSprite;

    ////////編集モードの種類///////////////////////////////////////////////////////////////
    /// <summary>
    /// Holds one EDIT_MODE at a time; with no initializer it starts as NODE_ADD_MODE, the zero
    /// value.
    /// </summary>
    EDIT_MODE editMode;
    //------------------------------------------編集モードの種類------------------

    LineDrawer lineDrawer;
    /// <summary>
    /// Starts at the home zoom level 10, a key of zList, since Start redraws before NewBoard.
    /// </summary>
    int zIndex = 10;
    bool isInsertMode=false;

    WWWForm wwwFormN;
    Layer layer;
    int frameCount;
    float nextTime;
    bool dialogEnable;
    float pinchInOutStartLength;
    bool turnInversion;

    float horizontalRadian;
    /// <summary>
    /// Starts at 1 for every session, independent of the DentLength and DentDepth PPF keys declared
    /// below.
    /// </summary>
    float dentRadius = 1f;
    bool denNodeShowOn = false;
    bool editingPathClosed = false;
    /// <summary>
    /// Initial value 0.5, half of dentRadius's starting value.
    /// </summary>
    float lastSegmentRadius = 0.5f;
    GameObject segmentDrawOld, segmentDrawNew;
    int UploadLimit;

    /// <summary>
    /// The save file and the copy file use distinct names, so saving a drawing and copying nodes do
    /// not overwrite each other's file.
    /// </summary>
    const string saveFileName = "saveData.txt";
    const string copyFileName = "copyData.txt";

    /// <summary>
    /// Reads ButtonList only after Input.GetKey succeeds, because &amp;&amp; short-circuits, so a
    /// missing buttonKey matters only while its key is held. GetKey stays true on every frame the
    /// key is down, so the tag is set again each frame. When several calls match in one pass, the
    /// last one wins, since each overwrites ClickedTag.
    /// </summary>
    private void KeyInput(KeyCode key, string buttonKey) {
        // activeSelf reads only the button's own active flag, so a button whose parent panel is
        // inactive still passes this check.
        if (Input.GetKey(key) && ButtonList[buttonKey].gameObject.activeSelf) {
            ClickedTag = buttonKey;
            // Cleared on every match, so any code that reads shortCutKey after this pass sees
            // false whenever at least one shortcut fired.
            shortCutKey = false;
        }
    }

    /// <summary>
    /// Null means no node is currently chosen as a snap target.
    /// </summary>
    GameObject snapConcatNode = null;
    GameObject clickingNode;
    bool leftClick;

    Vector3 cameraStartPosition;
    Vector3 touchStartSnapedPosition;

    Vector2 nodeClickStartPositionDisplay;


    /// <summary>
    /// Vectrosity lines: two for marquee outlines (rectangle and free-form) and two for grid dots
    /// at two sizes.
    /// </summary>
    VectorLine rectLines, freeLines, gridDotS, gridDotM;
    Canvas canvasRoot;
    Canvas canvasOption1, canvasOption2, canvasOption3, canvasOption4;
    Canvas canvasFile;

    Button ButtonFocus;

    Text textA, textB, textMoveRate,textCopyPasteRate;
    Text textFhbProgress, textFhbTolerance, textFhbInterval;
    Text textRotateRate, textHorizontalRotate;

    Text textCameraPositionX, textCameraPositionY, textCameraPositionZ;
    Text textMessage, textArc, textArcMax;

    Text textErase, textGridPitch, textDentLength, textDentDepth;
    Toggle toggleDent;
    InputField inputMail, inputPass, inputMemo;

    Slider sliderHorizontal, sliderVertical;
    Toggle toggleResize;
    Text textHorizontal, textVertical;
    InputField inputWidth, inputHeight;

    //file Dialog
    RectTransform panelFileRect, gridFileRect, vScrollbarFileRect, textFileRect;
    /// <summary>
    /// Holds the rows of the download list in the file dialog.
    /// </summary>
    ListViewController downLoadList;

    InputField inputSpriteSize;
    Slider sliderSpriteSize;

    /// <summary>
    /// Set while the camera is being moved, so that pointer drags move the view instead of editing
    /// nodes.
    /// </summary>
    bool isCameraMove;

    bool snapedEndToBeginInAddMode;

    int dialogEnableWait;

    //ボタン用文字列
    const int panelWidth = 250;
    /// <summary>
    /// These three strings set a button's behaviour: a plain press, an on/off toggle, or one choice
    /// in a radio group.
    /// </summary>
    const string ButtonTypeNomal = "normal";
    const string ButtonTypeToggle = "toggle";
    const string ButtonTypeRadio = "radio";

    //リストタグ
    const string TagTest = "TagTest";
    /// <summary>
    /// Each tag's value is the same text as its constant name, except TagFileDialogClose.
    /// </summary>
    const string TagA = "TagA";
    const string TagY = "TagY";
    const string TagZ = "TagZ";
    const string TagV = "TagV";

    /// <summary>
    /// Panel names follow a corner-and-index pattern, with seven TL panels and five TR panels.
    /// </summary>
    const string Panel_TL = "Panel_TL";
    const string Panel_TL2 = "Panel_TL2";
    const string Panel_TL3 = "Panel_TL3";
    const string Panel_TL4 = "Panel_TL4";
    const string Panel_TL5 = "Panel_TL5";
    const string Panel_TL6 = "Panel_TL6";
    const string Panel_TL7 = "Panel_TL7";
    const string Panel_TR = "Panel_TR";
    const string Panel_TR2 = "Panel_TR2";
    const string Panel_TR3 = "Panel_TR3";
    const string Panel_TR4 = "Panel_TR4";
    const string Panel_TR5 = "Panel_TR5";

    const string TagDialogFile = "TagDialogFile";

    const string TagUndo = "TagUndo";
    const string TagRedo = "TagRedo";
    const string TagNodeAdd = "TagNodeAdd";
    const string TagSquare = "TagSquare";
    const string TagSegmentDraw = "TagSegmentDraw";
    const string TagOpenPath = "TagOpenPath";
    const string TagClosePath = "TagClosePath";
    const string TagSelectRect = "TagSelectRect";
    const string TagSelectFree = "TagSelectFree";
    const string TagSelectPath = "TagSelectPath";
    const string TagMarqueeZoom = "TagMarqueeZoom";
    const string TagSelectedCancel = "TagSelectedCancel";
    const string TagSelectAll = "TagSelectAll";
    const string TagRemoveNodes = "TagRemoveNodes";
    const string TagNNS = "TagNNS";
    const string TagS2n = "TagS2n";
    const string TagAddIntersectionNode = "TagAddIntersectionNode";
    const string TagNNN = "TagNNN";
    const string TagSdel = "TagSdel";
    const string TagErase = "TagErase";
    const string TagSdent = "TagSdent";

    const string TagDialogArc = "TagDialogArc";
    const string TagStraightCommit = "TagStraightCommit";
    const string TagBezierCommit = "TagBezierCommit";
    const string TagArcBezierCorrect = "TagArcBezierCorrect";
    const string TagBezier2Commit = "TagBezier2Commit";
    const string TagFhb = "TagFhb";
    const string TagB2N = "TagB2N";
    const string TagInsert = "TagInsert";
    const string TagCopyPaste = "TagCopyPaste";
    const string TagCameraU = "TagCameraU";
    const string TagCameraD = "TagCameraD";
    const string TagCameraL = "TagCameraL";
    const string TagCameraR = "TagCameraR";
    const string TagLBZoomIn = "TagLBZoomIn";
    const string TagLBZoomOut = "TagLBZoomOut";
    const string TagCameraInit = "TagCameraInit";

    const string TagEraseCancel = "TagEraseCancel";
    const string TagEraseCommit = "TagEraseCommit";
    const string TagErase1U = "TagErase1U";
    const string TagErase1D = "TagErase1D";
    const string TagErase2U = "TagErase2U";
    const string TagErase2D = "TagErase2D";

    const string TagDentCancel = "TagDentCancel";
    const string TagDentCommit = "TagDentCommit";
    const string TagDentLength1U = "TagDentLength1U";
    const string TagDentLength1D = "TagDentLength1D";
    const string TagDentLength2U = "TagDentLength2U";
    const string TagDentLength2D = "TagDentLength2D";
    const string TagDentLength3U = "TagDentLength3U";
    const string TagDentLength3D = "TagDentLength3D";
    const string TagDentDepth1U = "TagDentDepth1U";
    const string TagDentDepth1D = "TagDentDepth1D";
    const string TagDentDepth2U = "TagDentDepth2U";
    const string TagDentDepth2D = "TagDentDepth2D";
    const string TagDentDepth3U = "TagDentDepth3U";
    const string TagDentDepth3D = "TagDentDepth3D";

    /// <summary>
    /// Unlike the other tags, the value is "TagDialogClose" and not the constant's name, so any
    /// lookup by string must use "TagDialogClose".
    /// </summary>
    const string TagFileDialogClose = "TagDialogClose";
    const string TagDialogXOpt1 = "TagDialogXOpt1";
    const string TagLoad = "TagLoad";
    const string TagSave = "TagSave";
    const string TagNew = "TagNew";
    const string TagUpLoad = "TagUpLoad";
    const string TagLink = "TagLink";
    const string TagDownLoadSvgData = "TagDownLoadSvgData";
    const string TagIdPwShow = "TagIdPwShow";
    const string TagShowPass = "TagShowPass";
    const string TagIdPwCommit = "TagIdPwCommit";
    const string TagCopyPasteUp = "TagCopyPasteUp";
    const string TagCopyPasteDown = "TagCopyPasteDown";
    const string TagCopyPasteLeft = "TagCopyPasteLeft";
    const string TagCopyPasteRight = "TagCopyPasteRight";
    const string TagCopyPasteCancel = "TagCopyPasteCancel";
    const string TagCopyPasteCommit = "TagCopyPasteCommit";
    const string TagCopyPasteRate1U = "TagCopyPasteRate1U";
    const string TagCopyPasteRate1D = "TagCopyPasteRate1D";
    const string TagCopyPasteRate2U = "TagCopyPasteRate2U";
    const string TagCopyPasteRate2D = "TagCopyPasteRate2D";
    const string TagCopyPasteRate3U = "TagCopyPasteRate3U";
    const string TagCopyPasteRate3D = "TagCopyPasteRate3D";
    const string TagGridOnOff = "TagGridOnOff";
    const string TagSnapOnOff = "TagSnapOnOff";
    const string TagNodeShowOnOff = "TagNodeShowOnOff";

    const string TagDialogRotate = "TagDialogRotate";
    const string TagHorizontal = "TagHorizontal";

    const string TagDialogResize = "TagDialogResize";
    const string TagDialogSprite = "TagDialogSprite";
    const string TagResizeCancel = "TagResizeCancel";
    const string TagResizeCommit = "TagResizeCommit";
    const string TagSpriteCommit = "TagSpriteCommit";
    const string TagSpriteHide = "TagSpriteHide";
    const string TagSpriteLoad = "TagSpriteLoad";

    const string TagRotateCancel = "TagRotateCancel";
    const string TagRotateCommit = "TagRotateCommit";
    const string TagRotateRate1U = "TagRotateRate1U";
    const string TagRotateRate1D = "TagRotateRate1D";
    const string TagRotateRate2U = "TagRotateRate2U";
    const string TagRotateRate2D = "TagRotateRate2D";
    const string TagRotateRate3U = "TagRotateRate3U";
    const string TagRotateRate3D = "TagRotateRate3D";
    const string TagRotateTurnLR = "TagRotateTurnLR";
    const string TagRotateTurnTB = "TagRotateTurnTB";
    const string TagRotateLeft = "TagRotateLeft";
    const string TagRotateRight = "TagRotateRight";
    const string TagRotateL90 = "TagRotateL90";
    const string TagRotateR90 = "TagRotateR90";

    const string TagArcCancel = "TagArcCancel";
    const string TagArcCommit = "TagArcCommit";
    const string TagAddArcNode = "TagAddArcNode";
    const string TagArc1U = "TagArc1U";
    const string TagArc1D = "TagArc1D";
    const string TagArc2U = "TagArc2U";
    const string TagArc2D = "TagArc2D";
    const string TagArc3U = "TagArc3U";
    const string TagArc3D = "TagArc3D";

    const string TagColorChange1 = "TagColorChange1";
    const string TagColorChange2 = "TagColorChange2";
    const string TagColorDialog = "TagColorDialog";
    const string TagColorPalette1 = "TagColorPalette1";
    const string TagColorPalette2 = "TagColorPalette2";
    const string TagColorYellow = "TagColorYellow";
    const string TagColorGreen = "TagColorGreen";
    const string TagColorCancel = "TagColorCancel";

    const string TagMoveU = "TagMoveU";
    const string TagMoveD = "TagMoveD";
    const string TagMoveL = "TagMoveL";
    const string TagMoveR = "TagMoveR";
    const string TagMoveRate0U = "TagMoveRate0U";
    const string TagMoveRate0D = "TagMoveRate0D";
    const string TagMoveRate1U = "TagMoveRate1U";
    const string TagMoveRate1D = "TagMoveRate1D";
    const string TagMoveRate2U = "TagMoveRate2U";
    const string TagMoveRate2D = "TagMoveRate2D";
    const string TagMoveRate3U = "TagMoveRate3U";
    const string TagMoveRate3D = "TagMoveRate3D";
    const string TagGridPitchDown = "TagGridPitchDown";
    const string TagGridPitchUp = "TagGridPitchUp";

    //アプリバージョン
    const string appVersion = "1.2";

    /// <summary>
    /// Compared with the values below, this is about 55 times nodeSizeL.
    /// </summary>
    const float squarMin = 1.0f;		//一辺最小の正方形

    //使用定数
    const float halfWidth = 150;
    /// <summary>
    /// Doubled, these two give 300 by 220.
    /// </summary>
    const float halfHeight = 110;
    /// <summary>
    /// nodeSizeL is exactly twice nodeSizeS, giving two node display sizes.
    /// </summary>
    const float nodeSizeS = 0.009f;
    const float nodeSizeL = 0.018f;
    /// <summary>
    /// Applied when snapping is off, as the constant's name says.
    /// </summary>
    const float snapRateOff = 0.025f;

    /// <summary>
    /// The two widths are in a 1:2 ratio.
    /// </summary>
    const float LineWidth2 = 0.5f;
    const float LineWidth3 = 1f;
    /// <summary>
    /// Gives lines a small negative z offset so they sit just apart from objects at z 0 along the z
    /// axis.
    /// </summary>
    const float LineZ = -0.01f;

    private GameObject main_camera;

    bool nodeShowOn = false;

    /// <summary>
    /// Network requests are given 5 seconds.
    /// </summary>
    const float timeoutsec = 5.0f;

    /// <summary>
    /// The app endpoints and the lock-named endpoints share one host and differ only in their
    /// paths.
    /// </summary>
    const string uploadUrl = "https://svg-server.example/svgCreator/app/upload.php";
    const string downloadListUrl = "https://svg-server.example/svgCreator/app/downloadList.php";
    const string lockDownloadListUrl = "https://svg-server.example/svgCreator/svg/downloadList_svg.php";

    const string downloadSvgDataUrl = "https://svg-server.example/svgCreator/app/downloadSvgData.php";
    const string lockDownloadSvgDataUrl = "https://svg-server.example/svgCreator/svg/downloadSvgData_svg.php";

    const string downloadUrl = "https://svg-server.example/svgCreator/";
    const string lockDownloadUrl = "https://svg-server.example/download";

    bool touchStarted;
    bool nodeTouching;
    bool nodeDraging;
    bool nodeMoved;
    bool clickedNodeReclick;

    /// <summary>
    /// Caps the node count at 6500.
    /// </summary>
    const int NodeLimit = 6500;

    //PPFキー
    const string PpfKey_selectedColor = "selectedColor";
    /// <summary>
    /// Key names under which settings are saved and read back between sessions, covering account,
    /// rates, grid and snap state.
    /// </summary>
    const string PpfKey_Unlock = "Unlock";
    const string PpfKey_UserMail = "UserMail";
    const string PpfKey_UserPass = "UserPass";
    const string PpfKey_MoveRate = "MoveRate";
    const string PpfKey_RotateRate = "RotateRate";
    const string PpfKey_SizeRate = "SizeRate";
    const string PpfKey_Radius = "Radius";
    const string PpfKey_EraseLength = "EraseLength";
    const string PpfKey_DentLength = "DentLength";
    const string PpfKey_DentDepth = "DentDepth";
    const string PpfKey_GridOn = "GridOn";
    const string PpfKey_SnapOn = "SnapOn";
    const string PpfKey_NodeShowOn = "NodeShowOn";
    const string PpfKey_GridPitch = "GridPitch";

    //PPFキー詳細データ
    const string OffState = "0";
    /// <summary>
    /// On and off flags are stored as the strings "1" and "0" rather than as booleans.
    /// </summary>
    const string OnState = "1";
    /// <summary>
    /// Download data is split twice, first on '^' and then on '!'. The second delimiter is public
    /// so other classes can split the same data.
    /// </summary>
    const char downLoadDataDelimi_1 = '^';
    public const char downLoadDataDelimi_2 = '!';
    /// <summary>
    /// A colour is kept as one string with its components separated by commas.
    /// </summary>
    const char prefColorDelimitor = ',';

    /// <summary>
    /// Both start false here; their saved state lives under PpfKey_GridOn and PpfKey_SnapOn.
    /// </summary>
    bool gridOn;
    bool snapOn;

    ////////ボタン・リスト等GUI入力判定処理///////////////////////////////////////////////////////////////
    private void AddPanel(string name) {
        // The "as" cast stores null, without throwing, when the found component is not a PanelCs.
        panelList.Add(name, ComCs.GetFindCompornent(canvasRoot.transform, name, "PanelCs") as PanelCs);
    }

    private Canvas GetCanvas(string name) {
        // Searches by a single name only; the overloads below take two or three names as an array.
        return ComCs.GetFindCompornent(canvasRoot.transform, name, "Canvas") as Canvas;
    }

    private InputField GetInputField(string name1, string name2) {
        // Two-name form; the three-name overload below differs only in how many names it passes.
        return ComCs.GetFindCompornent(canvasRoot.transform, new string[] { name1, name2 }, "InputField") as InputField;
    }

    private InputField GetInputField(string name1, string name2, string name3) {
        return ComCs.GetFindCompornent(canvasRoot.transform, new string[] { name1, name2, name3 }, "InputField") as InputField;
    }

    private Slider GetSlider(string name1, string name2) {
        // As with the other getters, a component of another type becomes null through "as" rather
        // than raising a cast error.
        return ComCs.GetFindCompornent(canvasRoot.transform, new string[] { name1, name2 }, "Slider") as Slider;
    }

    private Toggle GetToggle(string name1, string name2) {
        return ComCs.GetFindCompornent(canvasRoot.transform, new string[] { name1, name2 }, "Toggle") as Toggle;
    }

    private Text GetText(string[] nameArray) {
        // Takes the name array directly, so callers can pass any number of names without a
        // separate overload.
        return ComCs.GetFindCompornent(canvasRoot.transform, nameArray, "Text") as Text;
    }
}
