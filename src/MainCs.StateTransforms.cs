/*
 * Holds the editor state and the edit operations applied to the selected nodes of a stamp drawing.
 * Mirroring, rotation and resizing all pivot on editRectCenter. Each moves both the selected node
 * objects and the selection rectangle's points in rectLines, then redraws. Mirror and rotate work
 * from the nodes' current positions, while resize always starts from the positions stored in
 * editNodePositionList. The dent tools place nodes relative to a segment's midpoint and direction.
 * Other members build a rectangle path from a drag, smooth point lists with a moving average, and
 * load and scale a background picture in bgSprite.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Vectrosity;
using System.Windows.Forms;

public partial class MainCs : MonoBehaviour {
  //云端登录的相关变量设置
  public static string ClickedTag = "";
  public static string downLoadUserId = "";
  public static string downLoadDataId = "";//暂时只有这个
  public static string downLoadMemo = "";
   //云端登录的相关变量设置--------------ここまで★★★

  /* 编辑模式 编辑状态 */
  private EDIT_MODE     defaultMode = EDIT_MODE.RECT_SELECT_MODE;

  /* 各模式参数 */
  private Vector2       freeSelectLastNode = Vector2.zero;
  private List<Vector3> freeSelectNodeList = new List<Vector3>();
  private Dictionary<EDIT_MODE, string> modeText = new Dictionary<EDIT_MODE, string>();
  private Dictionary<int, float[]> zList  = new Dictionary<int, float[]>();
  private string                      postUlr     = "";
  private REQUEST_TYPE                requestType = REQUEST_TYPE.non;
  private POST_RET                    postRet     = POST_RET.non;
  private string                      postResponse = "";
  private string        fps                 = "";
  private string        colorSelectedButton = "";

  /* 来源于模式选择 */
  enum EDIT_MODE {
    NODE_ADD_MODE  = 0,
    PATH_SELECT_MODE,
    RECT_SELECT_MODE,
    FREE_SELECT_MODE,
    MARQUEEZOOM_MODE,
    SEGMENT_DRAW_MODE,
    SQUARE_MODE
  }

  enum OFFLINE_MODE {
    ERR = 0,
    ALONE
  }

  enum POST_RET {
    success = 0,
    failure,
    wait,
    non
  }

  enum REQUEST_TYPE {
    ExecuteUpLoad = 0,
    ExecuteDowLoadList,
    ExecuteDowLoadSvgData,
    non
  }

  /* 编辑模式 空间数 编辑状态 */
  private Dictionary<GameObject, Vector3> editNodePositionList = new Dictionary<GameObject, Vector3>();
  /// <summary>
  /// Stored corner arc radius per selected node, which a uniform resize multiplies by the width
  /// rate.
  /// </summary>
  private Dictionary<GameObject, float>   editNodeRadiusList = new Dictionary<GameObject, float>();
  private decimal               rotateAngle     = 15.0M;
  /// <summary>
  /// Pivot shared by mirroring, rotation and resizing.
  /// </summary>
  private Vector2               editRectCenter = Vector2.zero;

  /* 键盘移动和对齐 */
  private decimal               keyMoveRate = 1.0M;
  private decimal               keyMoveMin  = 0.0M;
  private decimal               gridPitch   = 10.0M;

  /* 角 空间数 编辑状态 */
  private decimal arcRadius = 1.00M;

  // control
  private decimal maxArcValue = 0.00M;
  private decimal maxEraseDent = 0.0M;

  # region Dent

  /// <summary>
  /// Nodes placed by DrawDent, which only acts once this list holds exactly four.
  /// </summary>
  private List<GameObject>   editNodes  = new List<GameObject>();
  private Vector3 dentCenter            = Vector3.zero;
  private decimal eraseLength           = 0.3M;
  private decimal dentLength            = 0.3M;
  private decimal dentDepth             = 0.3M;

  #endregion

  # region copypaste
  List<List<PathCS>> copyPastePaths = new List<List<PathCS>>();
  decimal copyPasteRate = 1.0M;
  List<Vector2> copyPasteHistory = new List<Vector2>(); // コピーポジションの履歴
  Vector2 copyPasteCurrent = Vector2.zero;

  List<string>  pasteLines = new List<string>();

  #endregion

  
  /* 背景色 */
  private List<string> radioButtons = new List<string>();

  private Dictionary<string, GameObject>  ButtonList = new Dictionary<string,GameObject>();

  private Dictionary<string, PanelCs> panelList = new Dictionary<string, PanelCs>();

  // Size
  float spriteInitSize = 1.0F;
  /// <summary>
  /// spriteInitSize times the size slider rate, applied as the sprite's uniform scale.
  /// </summary>
  float spriteResize = 1.0F;
  

  public bool shortCutKey = true;
  /* 0 Start 1 Init */
  private Vector2 inputStartPositionDisplay = Vector2.zero;
  private Vector2 inputEndPositionDisplay   = Vector2.zero;
  private Vector3 rectStartPosition         = Vector3.zero;
  private Vector3 rectEndPosition           = Vector3.zero;


  // D 空间数 编辑状态
  private const decimal eraseDentRate1 = 1.0M;
  private const decimal eraseDentRate2 = 0.1M;
  private const decimal eraseDentRate3 = 0.025M;







 private const decimal rotateRateMax = 90.0M;
 private const decimal rotateRateMin = 0.1M;
 private const decimal rotateRate1   = 10.0M;
 private const decimal rotateRate2   = 1.0M;
 private const decimal rotateRate3   = 0.1M;


 private const decimal moveRateMax   = 50.000M;


 private const decimal keyMoveMoveRate0 = 10.0M;
 private const decimal keyMoveMoveRate1 = 1.0M;
 private const decimal keyMoveMoveRate2 = 0.1M;


 private const decimal GridPitchMax = 10.0M;
 private const decimal GridPitchMin = 1.0M;
 private const decimal GridPitchMoveRate2 = 1.0M;


 private const decimal arcRMax   = 10.00M;
 private const decimal arcRMin   =  0.01M;
 private const decimal arcRRate1 =  1.00M;
 private const decimal arcRRate2 =  0.10M;
 private const decimal arcRRate3 =  0.01M;



 /// <summary>
 /// Subtracted from the segment length when InsertEditNodes derives maxEraseDent.
 /// </summary>
 private const decimal minEraseDent   = 0.0M;




 private const decimal fhbToleranceRate1  = 1.0M;
 private const decimal fhbToleranceRate2  = 0.1M;
 private const decimal minFhbTolerance    = 0.1M;
 private const decimal maxFhbTolerance    = 2.5M;
 private const decimal fhbIntervalRate1 = 0.10M;
 private const decimal minFhbInterval = 0.20M;
 private const decimal maxFhbInterval = 1.00M;

  /// <summary>
  /// Mirrors each point about editRectCenter: with center x 5, a node at x 8 becomes 5 + (3 * -1) =
  /// 2. lr picks a left-right mirror, otherwise a top-bottom one; turnInversion flips on every
  /// call, so two mirrors restore both the geometry and the flag.
  /// </summary>
  void EditTurnInversion(bool lr) {
    float x = 0;
    float y = 0;
    turnInversion = !turnInversion;
    foreach (KeyValuePair<GameObject, Vector3> nodelist in editNodePositionList) {
      GameObject node = nodelist.Key;
      if (lr) {
        x = editRectCenter.x + ((node.transform.position.x - editRectCenter.x) * -1);
        y = node.transform.position.y;
      } else {
        x = node.transform.position.x;
        y = editRectCenter.y + ((node.transform.position.y - editRectCenter.y) * -1);        
      }
      node.transform.position = new Vector3(x, y, node.transform.position.z);
    }
    // The selection rectangle gets the same mirror so it stays aligned with the flipped nodes.
    for (int n = 0; n < rectLines.points3.Count; n++) {
      if (lr) {
        x = editRectCenter.x + ((rectLines.points3[n].x - editRectCenter.x) * -1);
        y = rectLines.points3[n].y;
      } else {
        x = rectLines.points3[n].x;
        y = editRectCenter.y + ((rectLines.points3[n].y - editRectCenter.y) * -1);        
      }

      rectLines.points3[n] = new Vector3(x, y, rectLines.points3[n].z);
    }

  rectLines.Draw3D();
  Redraw();
  RotateSet();
  }


  /// <summary>
  /// Converts degrees to radians, e.g. 15 becomes about 0.2618.
  /// </summary>
  void EditRotateAngle(float angle) {
    RotateRadian(angle / 180F * (float)Math.PI);
  }

  /// <summary>
  /// Rotates from the current positions, so repeated calls accumulate: two 15 degree calls give 30
  /// degrees.
  /// </summary>
  void RotateRadian(float radian) {
    horizontalRadian = 0;

    float cos = Mathf.Cos(radian);
    float sin = Mathf.Sin(radian);
    foreach (KeyValuePair<GameObject, Vector3> nodelist in editNodePositionList) {
      GameObject node = nodelist.Key;
      float w = node.transform.position.x - editRectCenter.x;
      float h = node.transform.position.y - editRectCenter.y;
      // Standard 2D rotation of the offset from the pivot: offset (1, 0) rotated 90 degrees
      // becomes (0, 1).
      float nx = (w * cos) - (h * sin);
      float ny = (w * sin) + (h * cos);
      node.transform.position = new Vector3(editRectCenter.x + nx, editRectCenter.y + ny, node.transform.position.z);
    }
    for (int n = 0; n < rectLines.points3.Count; n++) {
      float w = rectLines.points3[n].x - editRectCenter.x;
      float h = rectLines.points3[n].y - editRectCenter.y;
      float nx = (w * cos) - (h * sin);
      float ny = (w * sin) + (h * cos);
      rectLines.points3[n] = new Vector3(editRectCenter.x + nx, editRectCenter.y + ny, rectLines.points3[n].z);
    }
    rectLines.Draw3D();

  RotateSet();
  }

  /// <summary>
  /// After any rotation the commit button is enabled, the horizontal control is disabled and the
  /// pending horizontal angle and its text are cleared.
  /// </summary>
  void RotateSet() {
    SetEnabled(TagRotateCommit, true);
    SetEnabled(TagHorizontal, false);
    horizontalRadian = 0;
    textHorizontalRotate.text = "";
  }


  /// <summary>
  /// Prepares a dent on the segment between targetSegment[0] and targetSegment[1]. Node display is
  /// switched off for the dialog, and its previous value is kept in denNodeShowOn.
  /// </summary>
  void InsertEditNodes(List<GameObject> targetSegment) {
    editNodes.Clear();
    dialogEnable = true;

    denNodeShowOn = nodeShowOn;
    nodeShowOn = false;

    PathCS path = targetSegment[0].GetComponent<NodeCS>().Path;
    editingPathClosed = path.Closed;

    // The segment direction, which DrawDent uses as an angle.
    dentRadius = ComCs.GetDirection(targetSegment[0], targetSegment[1]);
    float distance = ComCs.GetDistance(targetSegment[0], targetSegment[1]) - (float)minEraseDent;
    // Rounds the usable length to one decimal through string formatting: 2.46 becomes 2.5.
    maxEraseDent = Decimal.Parse(distance.ToString("0.0"));

    dentCenter = ComCs.GetCenter(targetSegment);
    // Both inserts are made at the segment midpoint in front of targetSegment[1]; DrawDent later
    // spreads them apart.
    editNodes.Add(path.InsertNode(targetSegment[1], dentCenter));
    editNodes.Add(path.InsertNode(targetSegment[1], dentCenter));
  }

  # region rectlines action

  void EndSquare(){
     // Both drag ends are turned from display to world coordinates and snapped before the corners
     // are built.
     Vector3 v0 = snapPosition(unprojectMousePosition(inputStartPositionDisplay),false);
     Vector3 v1 = snapPosition(unprojectMousePosition( inputEndPositionDisplay ),false);
     float xs = v0.x - v1.x;
     float ys = v0.y - v1.y;

      // Drags under 1 unit on either axis create nothing.
      if( Mathf.Abs(xs) >= squarMin && Mathf.Abs(ys) >= squarMin ) {
      PathCS path = layer.AddPath();
      path.AddPathNode(v0);
      // v0.x - xs equals v1.x, so for v0 (0,0) and v1 (4,3) the corners run (0,0), (4,0), (4,3),
      // (0,3).
      path.AddPathNode(new Vector3( v0.x - xs, v0.y, 0f ));
      path.AddPathNode(v1);
      path.AddPathNode(new Vector3( v0.x, v0.y - ys, 0f ));
      path.Commit(true);
      path.SetSelectAllNode(true);

      saveHistory();
 	}

  }


  /// <summary>
  /// Only acts while the resize toggle is enabled. When toggleResize is on, width and height come
  /// from separate sliders; otherwise the horizontal slider sets both.
  /// </summary>
  public void EditResizeSizeInput() {
    if (toggleResize.enabled) {
      float rateX = (sliderHorizontal.value / 100.0F);
      float rateY = 0;
      sliderVertical.gameObject.SetActive(toggleResize.isOn);
      if (toggleResize.isOn) {
        inputHeight.gameObject.SetActive(true);
        textVertical.gameObject.SetActive(true);
        textHorizontal.text = "Width (%)";
        rateY = (sliderVertical.value / 100.0F);
      } else {
        inputHeight.gameObject.SetActive(false);
        textVertical.gameObject.SetActive(false);
        textHorizontal.text = "Height, Width (%)";
        rateY = rateX;
      }
      foreach (KeyValuePair<GameObject, Vector3> nodeObj in editNodePositionList) {
        // A slider value of 150 gives rate 1.5, so a node stored at offset (2, 0) moves to offset
        // (3, 0).
        float wx = (nodeObj.Value.x - editRectCenter.x) * rateX;
        float wy = (nodeObj.Value.y - editRectCenter.y) * rateY;

        nodeObj.Key.transform.position = new Vector3(editRectCenter.x + wx, editRectCenter.y + wy , nodeObj.Key.transform.position.z);
        if (!toggleResize.isOn) {
          PathCS path = nodeObj.Key.GetComponent<NodeCS>().Path;
          // Only uniform scaling rebuilds arc corners, with the stored radius times the rate;
          // non-uniform scaling leaves arcs untouched.
          if (path.IsCorner(nodeObj.Key)) {
            if (path.IsArcNode(nodeObj.Key)) {
              path.RemoveArc(nodeObj.Key);
              path.AddArc(nodeObj.Key, (editNodeRadiusList[nodeObj.Key] * rateX));
            }
          }
        }
      }
      // Commit is offered only when some rate differs from 1.
      SetEnabled(TagResizeCommit, rateX != 1.0F || rateY != 1.0F);
      Redraw();
    }
  }



  /// <summary>
  /// Nodes 0 and 1 sit half of dentLength either side of the midpoint along the segment, and nodes
  /// 2 and 3 are pushed dentDepth away from them at right angles, since Math.Asin(1) is pi/2.
  /// </summary>
  public void DrawDent() {
    if (editNodes.Count == 4) {
      // dentLength 0.3 puts the two base nodes 0.15 either side of dentCenter.
      float x = (float)dentLength / 2.0F;
      editNodes[0].transform.position = ComCs.GetPosition(dentCenter, (0 - x), dentRadius);
      editNodes[1].transform.position = ComCs.GetPosition(dentCenter, x, dentRadius);

      // The toggle chooses which side of the segment the dent points to by flipping the sign of
      // the depth.
      float d = (float)dentDepth * (toggleDent.isOn ? (-1.0F) : 1.0F);
      editNodes[2].transform.position = ComCs.GetPosition(editNodes[0], d, dentRadius + (float)Math.Asin(1.0F));
      editNodes[3].transform.position = ComCs.GetPosition(editNodes[1], d, dentRadius + (float)Math.Asin(1.0F));
      Redraw();
    }
  }



  /* **********************************************Resize ************************************* */

  // Size
  public void ResizeSpriteSize() {
    // ShowSprite sets the base size to 10, so a slider value of 50 gives scale 5.
    float sizeRate = (sliderSpriteSize.value / 100.0F);
    spriteResize = spriteInitSize * sizeRate;

    bgSprite.transform.localScale = new Vector3(spriteResize, spriteResize, spriteResize);
  }


  #endregion
  /// <summary>
  /// Negates y and drops z.
  /// </summary>
  private Vector3 conv(Vector2 point){
    return new Vector3(point.x, -point.y, 0.0f);
  }
  private void testMain() {
    List<Vector2> balloon = new List<Vector2>();

    balloon.Add(new Vector2(3.175f, 0.725f));
    balloon.Add(new Vector2(3.025f, 0.625f));
    balloon.Add(new Vector2(2.800f, 0.550f));
    balloon.Add(new Vector2(2.550f, 0.375f));
    balloon.Add(new Vector2(2.225f, 0.250f));
    balloon.Add(new Vector2(2.000f, 0.175f));
    balloon.Add(new Vector2(1.750f, 0.000f));
    balloon.Add(new Vector2(1.200f, 0.000f));
    balloon.Add(new Vector2(0.750f, 0.125f));
    balloon.Add(new Vector2(0.400f, 0.350f));
    balloon.Add(new Vector2(0.200f, 0.375f));
    balloon.Add(new Vector2(0.000f, 0.475f));

    PathCS path = layer.AddPath();

    foreach(Vector2 point in balloon){
        path.AddPathNode(conv(point));
    }

    var points = CalculateMovingAverage(balloon, 3);

    PathCS path2 = layer.AddPath();

    foreach(Vector2 point in points){
        path2.AddPathNode(conv(point));
    }




  }

  /// <summary>
  /// Averages each run of windowSize consecutive points, giving points.Count - windowSize + 1
  /// results. For x values 0, 3, 6, 9 and window 3 the averages are 3 and 6; fewer points than the
  /// window yields an empty list.
  /// </summary>
  public static List<Vector2> CalculateMovingAverage(List<Vector2> points, int windowSize)
  {
    List<Vector2> movingAveragePoints = new List<Vector2>();

    for (int i = 0; i <= points.Count - windowSize; i++)
    {
        // 窓の開始インデックスを取得
        float sum_x = 0;
        float sum_y = 0;

        // 窓内の点のx座標の平均を計算
        for (int j = 0; j < windowSize; j++)
        {
            sum_x += points[i + j].x;
            sum_y += points[i + j].y;
        }

      float averageX = sum_x / windowSize;
      float averageY = sum_y / windowSize;

        // 平均を新しいリストに追加
        movingAveragePoints.Add(new Vector2(averageX, averageY));
    }

    return movingAveragePoints;
  }


  # region load image and show it in bgSprite

  /// <summary>
  /// Wraps the whole texture in a sprite pivoted at its center. If bgSprite has a SpriteRenderer, its
  /// scale is reset to the base size of 10 and the sprite is replaced; otherwise only a warning is
  /// logged.
  /// </summary>
  void ShowSprite(Texture2D texture)
        {
           //Texture（2Dテクスチャ）フォーマットからSprite(スプライト）フォーマットへ変換する
            Sprite imageconv = Sprite.Create(texture, new Rect(0,0, texture.width, texture.height), new Vector2(0.5f,0.5f));
            SpriteRenderer sr = bgSprite.GetComponent<SpriteRenderer>();

            // SpriteRendererが見つかった場合、スプライトを置き換える
            if (sr != null) {
              // Resetting the base also resets the scale that ResizeSpriteSize multiplies.
              spriteInitSize = 10.0F;
              bgSprite.transform.localScale = new Vector3(spriteInitSize, spriteInitSize, spriteInitSize);

              sr.sprite = imageconv;
            }
            else{
              Debug.LogWarning("ImagePrefabにSpriteRendererが見つかりません。");
            }

        }


  #endregion

}
