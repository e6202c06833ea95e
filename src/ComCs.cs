/*
 * Static helpers that the editor's other classes call for 2D geometry on points and node
 * GameObjects. Most GameObject overloads just read transform.position and forward to a Vector
 * overload, so the math lives in one place. Angles are radians, directions are normalised to [0,
 * 2π), and almost every method ignores z and returns z = 0. The class keeps no state except the
 * colors table, and no call order is required. It also holds small UI lookups and the text
 * conversion of colours.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class ComCs
{
    /// <summary>
    /// Keys for the colors table; the enum itself holds no colour values.
    /// </summary>
    public enum COLORS
    {
        Non
         ,
        Node1
         ,
        SelectedNode
         ,
        ClickingNode
         ,
        Pallette1//:background b1
         ,
        Pallette2//:background b2
         ,
        SelectedPath
         ,
        SelectedSegment
         ,
        GridLine
        ,//Grid color
        GridDotWhite
         ,
        GridDotGray
        ,
        Keisen//:background
        ,
        Suport//:background
        ,
        BeginNode
    } 
    /// <summary>
    /// Shared colour table keyed by COLORS; it starts null and nothing in this class fills it, so
    /// it must be assigned before any lookup.
    /// </summary>
    public static Dictionary<COLORS, Color> colors =null;


    /**
     * CREATE : 2017/05/10
     * Vector2をクローンする
     * @param Vector2 original
     * @return Vector2
     */
    public static Vector2 CloneVector(Vector2 vector2)
    {
        return new Vector2(vector2.x, vector2.y);
    }

    /**
     * CREATE : 2017/05/10
     * @Vector2 to Vector3
     */
    public static Vector3 CloneVector2To3(Vector2 vector2)
    {
        return new Vector3(vector2.x, vector2.y, 0);
    }

    /**
     * CREATE : 2017/05/10
     * @Vector3 to Vector2
     */
    public static Vector2 CloneVector3To2(Vector3 vector3)
    {
        return new Vector2(vector3.x, vector3.y);
    }

    /**
     * CREATE : 2017/05/07
     * Vector3をクローンする
     * @param Vector3 original
     * @return Vector3
     */
    public static Vector3 CloneVector(Vector3 vector3)
    {
        return new Vector3(vector3.x, vector3.y, vector3.z);
    }

    /**
     * CREATE : 2017/05/07
     * GameObjectから座標をクローンする
     * @param GameObject gameObject
     * @Vector3
     */
    public static Vector3 CloneVector(GameObject gameObject)
    {
        // Unity's overloaded == also treats a destroyed object as null here, so both cases give
        // the origin instead of failing.
        if (gameObject == null)
        {
            return Vector3.zero;
        }
        return ComCs.CloneVector(gameObject.transform.position);
    }
    
    /**
     * CREATE : 2017/05/07
     * 2つの座標が同じかどうか
     * @param Vector3 arg1
     * @param Vector3 arg2
     * @return boolean
     */
    public static bool IsApproximately(Vector3 arg1, Vector3 arg2)
    {
        // Only x and y are compared, so points that differ only in z count as the same;
        // Mathf.Approximately allows for float rounding error.
        return Mathf.Approximately(arg1.x, arg2.x) && Mathf.Approximately(arg1.y, arg2.y);
    }
    
    /**
     * CREATE : 2017/05/07
     * 2つのGameObjectの座標が同じかどうか
     * @param GameObject arg1
     * @param GameObject arg2
     * @return boolean
     */
    public static bool IsApproximately(GameObject arg1, GameObject arg2)
    {
        return ComCs.IsApproximately(arg1.transform.position, arg2.transform.position);
    }

    /**
     * CREATE : 2017/05/13
     * 座標とGameObjectの座標が同じかどうか
     * @param Vector3 arg1
     * @param GameObject arg2
     * @return boolean
     */
    public static bool IsApproximately(Vector3 arg1, GameObject arg2)
    {
        return ComCs.IsApproximately(arg1, arg2.transform.position);
    }

    /**
     * CREATE : 2017/05/07
     * GameObjectから半径、角度を基に座標を出す
     * @param GameObject origin
     * @param float radius
     * @param float radian
     * @return Vector3
     */
    public static Vector3 GetPosition(GameObject origin, float radius, float radian)
    {
        return ComCs.GetPosition(origin.transform.position, radius, radian);
    }

    /**
     * CREATE : 2017/05/07
     * Vector3から半径、角度を基に座標を出す
     * @param Vector3 origin
     * @param float radius
     * @param float radian
     * @return Vector3
     */
    public static Vector3 GetPosition(Vector3 origin, float radius, float radian)
    {
        // Polar offset from origin that keeps origin.z: radius 2 and radian π/2 from (1,1,5) give
        // about (1,3,5).
        return new Vector3(origin.x + radius * Mathf.Cos(radian), origin.y + radius * Mathf.Sin(radian), origin.z);
    }

    /**
     * CREATE : 2017/05/07
     * Vector2から半径、角度を基に座標を出す
     * @param Vector2 origin
     * @param float radius
     * @param float radian
     * @return Vector2
     */
    public static Vector2 GetPosition(Vector2 origin, float radius, float radian)
    {
        return new Vector2(origin.x + radius * Mathf.Cos(radian), origin.y + radius * Mathf.Sin(radian));
    }

    /**
     * CREATE : 2017/05/07
     * 2つのGameObjectの距離を求める
     * @param GameObject go1
     * @param GameObject go2
     * @return float
     */
    public static float GetDistance(GameObject go1, GameObject go2)
    {
        return Vector3.Distance(go1.transform.position, go2.transform.position);
    }

    /**
     * CREATE : 2017/05/07
     * GameObject基準の斜め線上座標を求める
     * @param GameObject anchor
     * @param GameObject handle
     * @return Vector3
     */
    public static Vector3 GetDiagonalPosition(GameObject anchor, GameObject handle)
    {
        return ComCs.GetDiagonalPosition(anchor.transform.position, handle.transform.position);
    }

    /**
     * CREATE : 2017/05/07
     * Vector3基準の斜め線上座標を求める
     * @param Vector3 anchor
     * @param Vector3 handle
     * @return Vector3
     */
    public static Vector3 GetDiagonalPosition(Vector3 anchor, Vector3 handle)
    {
        // Reflects handle through anchor, giving the point on the same line at the same distance
        // on the other side: anchor (1,1) and handle (3,2) give (-1,0,0).
        return new Vector3((handle.x - anchor.x) * -1 + anchor.x, (handle.y - anchor.y) * -1 + anchor.y, 0);
    }

    /**
     * CREATE : 2017/05/07
     * Vector2基準の斜め線上座標を求める
     * @param Vector2 anchor
     * @param Vector2 handle
     * @param float rate
     * @return Vector2
     */
    public static Vector2 GetDiagonalPosition(Vector2 anchor, Vector2 handle, float rate)
    {
        // Same reflection scaled by rate: anchor (1,1), handle (3,2) and rate 0.5 give (0,0.5),
        // while rate 1 gives the plain mirror point.
        return new Vector2((handle.x - anchor.x) * -1 * rate + anchor.x, (handle.y - anchor.y) * -1 * rate + anchor.y);
    }

    /**
     * CREATE : 2017/05/07
     * 2つのVector3から中間座標を求める
     * @param Vector3 position1
     * @param Vector3 position2
     * @return Vector3
     */
    public static Vector3 GetCenter(Vector3 position1, Vector3 position2)
    {
        // Midpoint of the two points in x and y, with z forced to 0.
        return new Vector3(position1.x / 2 + position2.x / 2, position1.y / 2 + position2.y / 2, 0);
    }

    /**
     * CREATE : 2017/05/07
     * 2つのVector2から中間座標を求める
     * @param Vector2 position1
     * @param Vector2 position2
     * @return Vector2
     */
    public static Vector2 GetCenter(Vector2 position1, Vector2 position2)
    {
        return new Vector2(position1.x / 2 + position2.x / 2, position1.y / 2 + position2.y / 2);
    }

    /**
     * CREATE : 2017/05/10
     * 2つの座標から中間座標
     * @param List<GameObject> gameObjects
     * @return Vector3
     */
    public static Vector3 GetCenter(List<GameObject> gameObjects)
    {
        // Uses only the first two entries, so the list needs at least two items; any further
        // entries are ignored.
        return ComCs.GetCenter(gameObjects[0].transform.position, gameObjects[1].transform.position);
    }

    /**
     * CREATE : 2017/05/10
     * Vector3{XYZ}で交差しているかどうか
     * @param Vector3 a
     * @param Vector3 b
     * @param Vector3 c
     * @param Vector3 d
     * @return boolean
     */
    public static bool IsInteresection(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        // t,u and v,w are the direction vectors of segments ab and cd. Their cross product is zero
        // when the lines are parallel, and that includes collinear overlapping segments, which are
        // reported as not intersecting.
        var t = b.x - a.x;
        var u = b.y - a.y;
        var v = d.x - c.x;
        var w = d.y - c.y;
        if (t * w - v * u == 0)
        {
            return false;
        }
        // Straddle test: c and d must lie on opposite sides of line ab or on it, and a and b on
        // opposite sides of line cd. Using <= 0 makes a touching endpoint count as an
        // intersection. Example: a(0,0), b(2,0), c(1,-1), d(1,1) give 2 * -2 = -4 for the first
        // product and -2 * 2 = -4 for the second, so the result is true.
        if (((a.x - b.x) * (c.y - a.y) - (a.y - b.y) * (c.x - a.x)) * ((a.x - b.x) * (d.y - a.y) - (a.y - b.y) * (d.x - a.x)) <= 0 && ((c.x - d.x) * (a.y - c.y) - (c.y - d.y) * (a.x - c.x)) * ((c.x - d.x) * (b.y - c.y) - (c.y - d.y) * (b.x - c.x)) <= 0)
        {
            return true;
        }
        return false;
    }

    /**
     * CREATE : 2017/05/10
     * GameObjectから交差判定
     * @param GameObject segment1Begin
     * @param GameObject segment1End
     * @param GameObject segment2Begin
     * @param GameObject segment2End
     * @return boolean
     */
    public static bool IsInteresection(GameObject segment1Begin, GameObject segment1End, GameObject segment2Begin, GameObject segment2End)
    {
        return ComCs.IsInteresection(segment1Begin.transform.position, segment1End.transform.position, segment2Begin.transform.position, segment2End.transform.position);
    }
    /**
     * CREATE : 2017/05/10
     * 交点を返す
     * @param Vector3 a
     * @param Vector3 b
     * @param Vector3 c
     * @param Vector3 d
     * @return 
     */
    public static Vector3 GetInteresectionPoint(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        // td is the negation of the cross product IsInteresection compares with zero, so the lines
        // must not be parallel. tf is the weight of a in the result: a(0,0), b(2,0), c(1,-1),
        // d(1,1) give tc = -2, td = -4, tf = 0.5 and the point (1,0,0).
        var tc = (d.y - c.y) * (d.x - b.x) + (c.x - d.x) * (d.y - b.y);
        var td = (a.x - b.x) * (d.y - c.y) - (d.x - c.x) * (a.y - b.y);
        var tf = tc / td;
        return new Vector3(tf * a.x + (1 - tf) * b.x, tf * a.y + (1 - tf) * b.y, 0);
    }

    /**
     * CREATE : 2017/05/10
     * 小数点第三位を四捨五入（第四位以下がゼロの時除く)
     * @param float src
     * @return float
     */
    public static float GetRoundR(float src)
    {
        // Keeps two decimals by flooring after adding 0.05 hundredths: 1.236 gives floor(123.65) =
        // 123, so 1.23, and 1.2296 gives floor(123.01), so also 1.23.
        return Mathf.Floor(src * 100 + 0.05f) * 0.01f;
    }

    /**
     * CREATE : 2017/05/10
     * 左周りか右周りか
     * @param Vector3 goP
     * @param Vector3 node
     * @param Vector3 goN
     * @return 左周りはプラス、右周りはマイナス
     */
    public static float GetLR(Vector3 goP, Vector3 node, Vector3 goN)
    {
        var x = goP.x;
        var y = goP.y;
        var vx = node.x;
        var vy = node.y;
        var zx = goN.x;
        var zy = goN.y;
        // Cross product of the vectors from node to goP and from node to goN, which is zero when
        // the three points are collinear. Example: goP(0,0), node(1,0), goN(1,1) give -1, and
        // goN(1,-1) gives +1.
        var result = ((x - vx) * (zy - vy) - (y - vy) * (zx - vx));
        return result;
    }

    /**
     * CREATE : 2017/05/27
     * 左周りか右周りか
     * @param GameObject node
     * @return 左周りはプラス、右周りはマイナス
     */
    public static float GetLR(GameObject node)
    {
        // Both neighbours come from the node's NodeCS and must be set, since their transforms are
        // read without a check.
        var goP = node.GetComponent<NodeCS>().PrevNode;
        var goN = node.GetComponent<NodeCS>().NextNode;

        return ComCs.GetLR(goP.transform.position, node.transform.position, goN.transform.position);
    }

    /**
     * CREATE : 2017/05/10
     * 多角形に座標が含まれるか
     * @param Vector3	pointTarget  	点
     * @param Vector3	aPoint  	    多角形の点
     * @return boolean
     */
    public static bool IsPointInPolygon(Vector3 pointTarget, List<Vector3> aPoint)
    {

        // Crossing count with direction (nonzero winding). Each polygon edge is closed back to
        // aPoint[0] by i % nCount. An edge that crosses the horizontal line through pointTarget at
        // or to the right of it adds +1 or -1, depending on whether it runs up or down. The list
        // must hold at least one point.
        var nCount = aPoint.Count;
        var nCross = 0;
        var point = aPoint[0];
        var preX = pointTarget.x <= point.x;
        var preY = pointTarget.y <= point.y;

        for (var i = 1; i < nCount + 1; i++)
        {
            var currentPoint = aPoint[(i % nCount)];
            var isSamePositiveX = pointTarget.x <= currentPoint.x;
            var isSamePositiveY = pointTarget.y <= currentPoint.y;

            if (preY != isSamePositiveY)
            {// y座標が同じときは比較処理をしない →(y,y),↑(y,x)
                if (preX == isSamePositiveX)
                {// x座標が同じとき、cross判定について、右側(x)であること Pre (x,x),↑(y,x)x or ↓(y,x)x
                    // Both ends are on the same side in x, so the crossing lies to the right of
                    // the point only when both ends are at or beyond pointTarget.x.
                    if (preX)
                    {
                        // preY true means the edge starts at or above the point's y and runs down,
                        // giving -1; upward edges give +1.
                        nCross += preY ? -1 : 1;
                    }
                }
                else
                {// x座標が異なるとき(y,x),↓(x,y),↑(y,y)not x or ↓(x,y)=dummy or ↑(y,y)
                    // The ends straddle pointTarget.x, so the edge's x at pointTarget.y is
                    // interpolated, and the crossing counts if it is at or to the right of the
                    // point.
                    if (pointTarget.x <= point.x + (currentPoint.x - point.x) * (pointTarget.y - point.y) / (currentPoint.y - point.y))
                    {
                        nCross += preY ? -1 : 1;
                    }
                }	            
            }

            //開始点と終了点が同じなので座標を入れ替える
            point = currentPoint;
            preX = isSamePositiveX;
            preY = isSamePositiveY;
        }

        // Example: for the square (0,0),(2,0),(2,2),(0,2) and target (1,1), only the edge
        // (2,0)-(2,2) counts, so nCross = 1 and the point is inside; target (3,1) has no counted
        // edge, so it is outside.
        return nCross != 0;
    }

    /**
     * CREATE : 2017/05/10
     * @Vector 2点間からの角度を返す（各値：0～2π）
     */
    public static float GetDirection(float fromX, float fromY, float toX, float toY)
    {
        // Atan2 gives (-π, π], and negative results are shifted up by 2π so the range becomes [0,
        // 2π): from (0,0) to (0,-1) gives -π/2, returned as 3π/2.
        var direction = Mathf.Atan2(toY - fromY, toX - fromX);
        if (direction < 0)
        {
            direction += Mathf.PI * 2;
        }
        // Guards against a tiny negative angle whose sum with 2π rounds to exactly 2π in float,
        // which keeps the upper bound exclusive.
        if (Mathf.PI * 2 <= direction)
        {
            direction -= Mathf.PI * 2;
        }
        return direction;
    }

    /**
     * CREATE : 2017/05/10
     * Vector2
     */
    public static float GetDirection(Vector2 from, Vector2 to)
    {
        return ComCs.GetDirection(from.x, from.y, to.x, to.y);
    }

    /**
     * CREATE : 2017/05/10
     * Vector3
     */
    public static float GetDirection(Vector3 from, Vector3 to)
    {
        return ComCs.GetDirection(from.x, from.y, to.x, to.y);
    }

    /**
     * CREATE : 2017/05/10
     * GameObject
     */
    public static float GetDirection(GameObject from, GameObject to)
    {
        return ComCs.GetDirection(from.transform.position, to.transform.position);
    }

    /**
     * CREATE : 2017/05/10
     * GameObject3点の角度を求める　0～πの値を返す
     */
    public static float GetAngle(GameObject go1, GameObject go2, GameObject go3)
    {
        return ComCs.GetAngle(go1.transform.position, go2.transform.position, go3.transform.position);
    }

    /**
     * CREATE : 2017/05/10
     * Vector3３点の角度を求める　0～πの値を返す
     */
    public static float GetAngle(Vector3 v1, Vector3 vertex, Vector3 v2)
    {       
        return ComCs.GetAngle(v1.x, v1.y, vertex.x, vertex.y, v2.x, v2.y);
    }

    /**
     * CREATE : 2017/08/31
     * Vector2３点の角度を求める　0～πの値を返す
     */
    public static float GetAngle(Vector2 v1, Vector2 vertex, Vector2 v2)
    {
        return GetAngle(v1.x, v1.y, vertex.x, vertex.y, v2.x, v2.y);
    }

    /**
     * CREATE : 2017/05/10
     * Vector３点の角度を求める　0～πの値を返す
     */
    public static float GetAngle(float Px, float Py, float Cx, float Cy, float Qx, float Qy)
    {
        var P = Mathf.Atan2(Py - Cy, Px - Cx);
        var Q = Mathf.Atan2(Qy - Cy, Qx - Cx);
        // The two ray angles are subtracted and folded into [0, π]: rays at 3π/4 and -3π/4 differ
        // by 3π/2, which folds to π/2.
        var theta = Mathf.Abs(Q - P);
        if (Mathf.PI < theta)
        {
            theta = Mathf.PI * 2 - theta;
        }
        return theta;
    }

    /**
     * CREATE : 2017/05/10
     * @return -180～180 右回りに●度か、左回りにマイナス●度か
     */
    public static float GetLR(float arg1, float arg2)
    {
        // Turn from heading arg1 to heading arg2, returned in radians in (-π, π]. When both inputs
        // are in [0, 2π), as GetDirection gives them, the sum stays under 4π, so one subtraction
        // is enough. Example: arg1 π/4 and arg2 3π/2 give 13π/4, then 5π/4, then -3π/4; arg1 3π/2
        // and arg2 π/4 give 3π/4.
        var lr = arg2 + (Mathf.PI * 2 - arg1);
        if (Mathf.PI * 2 <= lr)
        {
            lr -= Mathf.PI * 2;
        }
        if (Mathf.PI < lr)
        {
            lr = -(Mathf.PI * 2 - lr);
        }
        return lr;
    }

    /**
     * CREATE : 2017/05/13
     * Vector2 3点の左右
     */
    public static float GetLR(Vector2 v1, Vector2 v2, Vector2 v3)
    {
        // Heading v1→v2 followed by v2→v3, so a counterclockwise turn is positive:
        // (0,0),(1,0),(1,1) give π/2, while the Vector3 overload gives -1 for the same points.
        var b = ComCs.GetDirection(v1, v2);
        var a = ComCs.GetDirection(v2, v3);
        return ComCs.GetLR(b, a);
    }

    /**
     * CREATE : 2017/05/27
     * 
     */
    public static List<Vector2> GetHorizontalPositions(List<Vector2> positions,float radian)
    {
        var result = new List<Vector2>();

        var c = Mathf.Cos(radian);
        var s = Mathf.Sin(radian);

        foreach(var position in positions)
        {
            // Each point is moved so positions[0] becomes the origin and is then rotated
            // counterclockwise by radian, so the first result is always (0,0). Example: positions
            // (1,1),(2,1) with radian π/2 give (0,0),(0,1).
            var xx = position.x - positions[0].x;
            var yy = position.y - positions[0].y;

            result.Add(new Vector2(xx * c - yy * s,xx * s + yy * c));
        }

        return result;
    }

    public static Vector3 GetRotatePosition(Vector2 position, float radian, Vector2 centerPostion)
    {
        var c = Mathf.Cos(radian);
        var s = Mathf.Sin(radian);
        // Rotation about centerPostion by radian, with z = 0 in the result.
        var result=ComCs.GetRotateXY(position.x, position.y, c, s, centerPostion.x, centerPostion.y);
        return new Vector3(result[0], result[1], 0);
    }

    public static float[] GetRotateXY(float x, float y, float cosS, float sinS,float centerX,float centerY)
    {
        // Shifts to the centre, applies the 2D rotation with the given cosine and sine, and shifts
        // back: (1,0) about (0,0) with cos 0 and sin 1 gives (0,1).
        var x1 = x - centerX;
        var y1 = y - centerY;
        return new float[]{ x1 * cosS - y1 * sinS + centerX, y1 * cosS + x1 * sinS + centerY };
    }

    public static List<Vector2> GetCombineLine(List<Vector2> arg1, List<Vector2> arg2)
    {
        // The result is a new list, so arg1 itself is not extended. arg2[0] is dropped, so when it
        // equals arg1's last point the joint appears only once.
        var result = new List<Vector2>(arg1);
        for(var i = 1; i < arg2.Count; i++)
        {
            result.Add(ComCs.CloneVector(arg2[i]));
        }
        return result;
    }

    public static float[] GetShahenTeihen(float radian, float height)
    {
        // Returns {height / sin(radian), height / tan(radian)}: radian π/6 and height 1 give {2,
        // about 1.732}.
        var shahenL = height / Mathf.Sin(radian);

        var teihenL = height / Mathf.Tan(radian);
        return new float[] { shahenL, teihenL };
    }

    public static float GetRadianAdd(float arg1,float arg2)
    {
        var result = arg1 + arg2;
        // Wraps the sum into [0, 2π] for sums between -2π and 4π, and a sum of exactly 2π is left
        // as is. Example: 3π/2 + π gives π/2.
        if (Mathf.PI * 2 < result)
        {
            result -= Mathf.PI * 2;
        }
        if (result < 0)
        {
            result += Mathf.PI * 2;
        }
        return result;
    }

    /**
     * 小さい方を返す
     * @param value1	value1	
     * @param value2	value2   	
     */
    public static float GetLower(float value1, float value2)
    {
        return value1 < value2 ? value1 : value2;
    }

    /**
     * 
     * @param rad	三角形の角度の一つ(ラジアン)
     * @param bottom	三角形の角度の一つのラジアンの底辺（中間点までの距離など）
     * @return 三角形の中間点までの高さ
     */
    public static float GetTriangleHeight(float rad,float bottom)
    {
		// Computes |bottom * tan(theta)|, where angles over π/2 are first reduced by π/2: rad π/4
		// or 3π/4 with bottom 2 both give 2.
		return Mathf.Abs(bottom * Mathf.Tan(GetTriangleTheta(rad)));
    }

    private static float GetTriangleTheta(float rad)
    {
		return Mathf.PI * 0.5f < rad?rad - Mathf.PI * 0.5f: rad;
    }

    /// <summary>
    /// PMCに渡す色を文字列で返す
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    public static string GeRgbText(Color color)
    {
        // Each channel is scaled to 0..255 and padded to three digits, giving nine digits: red
        // (1,0,0) gives "255000000".
        return (color.r * 255).ToString("000") + (color.g * 255).ToString("000") + (color.b * 255).ToString("000");
    }

    /// <summary>
    /// PMCから設定された文字列を色情報に変換
    /// </summary>
    /// <param name="rgb"></param>
    /// <returns></returns>
    public static Color GetColor(string rgb,Color defaultColor)
    {
        // Reads three-digit groups from the nine-digit form made by GeRgbText. An empty string
        // yields defaultColor, and alpha is always 1.
        return "" ==rgb?defaultColor:new Color(float.Parse(rgb.Substring(0, 3)) / 255, float.Parse(rgb.Substring(3, 3))/255, float.Parse(rgb.Substring(6, 3)) / 255, 1);
    }

    /// <summary>
    /// InputFieldを隠す
    /// </summary>
    /// <param name="target"></param>
    public static void HideInputField(InputField target)
    {
        target.gameObject.SetActive(false);
    }

    /// <summary>
    /// InputFieldを表示して、テキストをセットする
    /// </summary>
    /// <param name="target"></param>
    /// <param name="argText"></param>
    public static void ShowInputField(InputField target, string argText)
    {
        target.gameObject.SetActive(true);
        target.text = argText;
    }

    /// <summary>
    /// 名称から、RectTransformを取得する
    /// </summary>
    /// <param name="paretnt"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public static RectTransform GetRectTransform(Transform paretnt, string target)
    {
        // Transform.Find also accepts a slash-separated path. The child must exist, because its
        // gameObject is used without a check.
        return paretnt.transform.Find(target).gameObject.GetComponent<RectTransform>();

    }

    /// <summary>
    /// 名称から、Componentを取得する
    /// </summary>
    /// <param name="paretnt"></param>
    /// <param name="target"></param>
    /// <param name="component"></param>
    /// <returns></returns>
    public static Component GetFindCompornent(Transform paretnt, string target, string component)
    {
        // The component is looked up by its type name as a string.
        return paretnt.transform.Find(target).gameObject.GetComponent(component);
    }


    /// <summary>
    /// 名称から、Componentを取得する
    /// </summary>
    /// <param name="paretnt"></param>
    /// <param name="targetArray"></param>
    /// <param name="component"></param>
    /// <returns></returns>
    public static Component GetFindCompornent(Transform paretnt, string[] targetArray, string component)
    {
        var transform = paretnt;
        GameObject gameObject = null;
        // Descends one name per level, searching each next name under the previous match's
        // RectTransform. targetArray must be non-empty and every level must be found, and the
        // component is taken from the last match.
        foreach (var target in targetArray)
        {
            gameObject = transform.Find(target).gameObject;
            transform = gameObject.GetComponent<RectTransform>();

        }

        return gameObject.GetComponent(component);
    }


    /**
     * CREATE : 2017/05/07
     * 領域内の座標の最小と最大を取得する(上下、左右の順で返す）
     * @param  List<Vector2>nodes*
     * @return float[];
     */
    public static float[] GetTBLR(List<Vector2> nodes)
    {
        // Returns {top = max y, bottom = min y, left = min x, right = max x}, seeded from
        // nodes[0], so the list must be non-empty: (1,5),(3,-2) give {5,-2,1,3}.
        float[] result = new float[4];
        var t = nodes[0].y;
        var b = nodes[0].y;
        var l = nodes[0].x;
        var r = nodes[0].x;

        foreach (var vector2 in nodes)
        {
            if (vector2.y < b)
            {
                b = vector2.y;
            }
            if (vector2.x < l)
            {
                l = vector2.x;
            }
            if (t < vector2.y)
            {
                t = vector2.y;
            }
            if (r < vector2.x)
            {
                r = vector2.x;
            }
        }

        result[0] = t;
        result[1] = b;
        result[2] = l;
        result[3] = r;

        return result;
    }

    /**
     * CREATE : 2017/05/07
     * 領域内の座標の最小と最大を取得する(上下、左右の順で返す）
     * @param  List<Vector3>nodes
     * @return float[];
     */
    public static float[] GetTBLR(List<Vector3> nodes)
    {
        // Same bounds as the Vector2 overload; z is ignored.
        float[] result = new float[4];
        var t = nodes[0].y;
        var b = nodes[0].y;
        var l = nodes[0].x;
        var r = nodes[0].x;

        foreach (var vector3 in nodes)
        {
            if (vector3.y < b)
            {
                b = vector3.y;
            }
            if (vector3.x < l)
            {
                l = vector3.x;
            }
            if (t < vector3.y)
            {
                t = vector3.y;
            }
            if (r < vector3.x)
            {
                r = vector3.x;
            }
        }

        result[0] = t;
        result[1] = b;
        result[2] = l;
        result[3] = r;

        return result;
    }



    //閉領域を右回りに回っているのか左回りに回っているのかを判定する
    public static bool IsLeftPolygon(List<GameObject> pts)
    {
        // Shoelace sum of the closed outline, with the last point wrapping to pts[0]; a positive
        // signed area means counterclockwise order with y up. The triangle (0,0),(1,0),(0,1) gives
        // area 0.5, so true, while collinear or empty input gives 0 and false.
        float area = 0;
        for (int i = 0; i < pts.Count; i++)
        {
            Vector3 p1 = ComCs.CloneVector(pts[i].transform.position);
            Vector3 p2 = i < (pts.Count - 1) ? ComCs.CloneVector(pts[i + 1].transform.position) : ComCs.CloneVector(pts[0].transform.position);
            area += p1.x * p2.y - p1.y * p2.x;
        }
        return (area / 2) > 0;
    }

    //閉領域を右回りに回っているのか左回りに回っているのかを判定する
    public static bool IsLeftPolygon(List<Vector3> pts)
    {
        float area = 0;
        for (int i = 0; i < pts.Count; i++)
        {
            Vector3 p1 = pts[i];
            Vector3 p2 = i < (pts.Count - 1) ? pts[i + 1] : pts[0];
            area += p1.x * p2.y - p1.y * p2.x;
        }
        return (area / 2) > 0;
    }


    public static Vector3 GetNormalUnitVector(Vector3 a,Vector3 b,Vector3 c)
    {
        // Unit normal of the plane through a, b and c, taken from the cross product of two edges.
        // The points must not be collinear, since m is then zero. For a at the origin, b(1,0,0)
        // and c(0,1,0), the result is (0,0,1).
        Vector3 p1 = b - a;
        Vector3 p2 = c - a;

        Vector3 normal = Vector3.Cross(p1, p2);
        var m = normal.magnitude;

        normal /= m;

        return normal;

    }
}
