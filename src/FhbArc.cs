/*
 * Holds one piece of a drawn stroke as a list of points plus the direction of each step, and turns
 * it into curve segments. A raw stroke is filled point by point with AddPosition. It is then cut
 * either into runs that keep turning one way (CloneFhbLRO) or into pieces of roughly equal total
 * turn (DividSelf); every cut copies points together with their stored directions through
 * CloneSelf and AddCopy. Once prevFhbArc and nextFhbArc link neighbouring pieces,
 * GetHandlePositions gives two control handles per piece, bent by the neighbours' points so joins
 * stay smooth.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FhbArc {
    /// <summary>
    /// LEFT or RIGHT is set only by CloneFhbLRO and carried over by CloneSelf; GetHandlePositions
    /// treats anything but LEFT like RIGHT.
    /// </summary>
    public enum LINE_TYPE {
        LEFT,
        RIGHT,
        OTHER
    }

    public bool dirChanging;
    public bool sharpDivided;//parentの最後とくっつけるかcloneしてくっつけるかを判定する
    /// <summary>
    /// Neighbouring pieces read by GetHandleRadian; when null, that end's handle is bent using this
    /// piece's own third point from that end instead.
    /// </summary>
    public FhbArc prevFhbArc;
    public FhbArc nextFhbArc;

    private List<Vector2> positions;
    private LINE_TYPE lineType = LINE_TYPE.OTHER;
    /// <summary>
    /// Key i holds the direction of the step from positions[i-1] to positions[i], so key 0 never
    /// exists.
    /// </summary>
    private Dictionary<int, float> directions = new Dictionary<int, float>();

    public FhbArc(Vector2 positionArg, bool sharpDivided, bool dirChanging)
    {
        Init(positionArg, sharpDivided, dirChanging);
    }
    /// <summary>
    /// Needs at least one earlier point, which the constructor guarantees; the new point's index
    /// becomes its direction key.
    /// </summary>
    public void AddPosition(Vector2 positionArg)
    {
        int index = positions.Count;
        positions.Add(positionArg);
        directions.Add(index,
            ComCs.GetDirection(positions[index - 1], positionArg));
    }
    public FhbArc CloneFhbLRO(int beginIndex, FhbArc prevFhbArcLR)
    {
        // Four points from beginIndex are needed to read three step directions; with fewer, null
        // is returned.
        if (positions.Count() - 3 <= beginIndex)
        {//既に一括分割しています。
            return null;
        }
        float dirA = directions[beginIndex + 1];
        float dirB = directions[beginIndex + 2];
        float LR = ComCs.GetLR(dirA, dirB);

        // The sign of this first turn must hold for every later turn in the run.
        bool isLeft = 0 < LR;//後続に使用する。

        dirA = dirB;
        dirB = directions[beginIndex + 3];
        LR = ComCs.GetLR(dirA, dirB);
        if (isLeft != 0 < LR)
        {//無効な分割です。
            return null;
        }

        // A positive turn marks the run LEFT, a non-positive one RIGHT.
        LINE_TYPE lineType = (0 < LR) ? LINE_TYPE.LEFT : LINE_TYPE.RIGHT;
        dirA = dirB;

        bool isWindowDividConnecting = false;
        if (prevFhbArcLR != null)
        {
            // When the run before bends the other way, the two runs are joined at a shared point
            // rather than starting at beginIndex.
            if ((prevFhbArcLR.GetLineType() == LINE_TYPE.LEFT
                    && lineType == LINE_TYPE.RIGHT)
                || (prevFhbArcLR.GetLineType() == LINE_TYPE.RIGHT
                    && lineType == LINE_TYPE.LEFT))
            {
                isWindowDividConnecting = true;
            }
        }

        FhbArc arcLRO = null;
        if (isWindowDividConnecting)
        {//このLRのうちwindow分割を接続させます。
            // The previous run's last point is pulled back to the midpoint of its last two points,
            // and the new run starts there, flagged dirChanging so GetHandleRadian gives its start
            // handle no extra bend.
            Vector2 newPosition = ComCs.GetCenter(prevFhbArcLR.GetV2(-2),
                prevFhbArcLR.GetV2(-1));
            prevFhbArcLR.SetV2(-1, newPosition);
            arcLRO = new FhbArc(newPosition, sharpDivided, true);
        }
        else
        {//通常処理
            arcLRO = new FhbArc(GetV2(beginIndex), sharpDivided, false);
        }

        arcLRO.AddCopy(this, beginIndex + 1);
        arcLRO.AddCopy(this, beginIndex + 2);
        arcLRO.AddCopy(this, beginIndex + 3);
        arcLRO.lineType = lineType;

        // Adds points until the turn flips sign; e.g. turns +0.1, +0.2, -0.05 stop before the
        // point whose turn is -0.05.
        for (int i = beginIndex + 4; i < positions.Count; i++)
        {
            dirB = directions[i];
            LR = ComCs.GetLR(dirA, dirB);
            if (isLeft != 0 < LR)
            {
                break;
            }
            dirA = dirB;
            arcLRO.AddCopy(this, i);
        }

        return arcLRO;
    }
    public FhbArc CloneSelf(int beginIndex, int endIndex)
    {
        // The flags and lineType are kept; the first copied point gets no direction key, like the
        // first point of any arc.
        FhbArc arc = new FhbArc(positions[beginIndex], sharpDivided, dirChanging);
        arc.lineType = lineType;
        for (int i = beginIndex + 1; i <= endIndex; i++)
        {
            arc.AddCopy(this, i);
        }
        return arc;
    }
    public void AddCopy(FhbArc srcFhbArc, int index)
    {
        positions.Add(ComCs.CloneVector(srcFhbArc.GetV2(index)));
        directions.Add(positions.Count - 1, srcFhbArc.GetDir(index));
    }
    public List<FhbArc> DividSelf(float angle, bool closePath)
    {
        List<FhbArc> fhbArcs = new List<FhbArc>();
        fhbArcs.Add(CloneSelf(0, 1));
        // Degrees to radians; e.g. 90 becomes π/2.
        float relativeAngle = Mathf.Abs(Mathf.PI * (angle / 180));
        float absTotalLR = Mathf.Abs(GetTotalLR());
        // E.g. a total turn of 2.5 rad with 90 degrees gives ceil(2.5 / 1.571) = 2 pieces; a run
        // with no turn at all still makes one.
        int divCount = System.Math.Max(1, Mathf.CeilToInt(absTotalLR / relativeAngle));
        int lastShortCount = positions.Count % divCount;
        if (closePath)
        {
            lastShortCount--;
        }

        // If the points leave a remainder of 1 to 3 when shared out, one piece fewer is made; e.g.
        // 11 points over 2 pieces leaves 1, so a single piece takes them all.
        if (0 < lastShortCount && lastShortCount < 4)
        {//最後の分割はひとつ前の値を入力して帳尻を合わせる。
            divCount--;//分割数を減らす
        }
        float totalLR = 0f;
        float lrPerFhb = absTotalLR / divCount;
        int fhbInde = 0;//分割していくパラメータ
        // Points 0 and 1 are already in the first piece and the last point is added after the
        // loop. Each piece grows until its summed turn reaches the per-piece share; a new piece
        // then starts from points i-1 and i, so neighbouring pieces share one point.
        for (int i = 2; i < positions.Count - 1; i++)
        {
            totalLR += ComCs.GetLR(directions[i - 1], directions[i]);
            if (Mathf.Abs(totalLR) < lrPerFhb || fhbInde == divCount - 1)
            {//分割する必要がないため同じfhbに加える
                fhbArcs[fhbInde].AddCopy(this, i);
            }
            else
            {//分割する必要あり
                fhbInde++;
                fhbArcs.Add(CloneSelf(i - 1, i));
                // The turn at i is not carried into the new piece's total.
                totalLR = 0f;
            }
        }
        fhbArcs[fhbInde].AddCopy(this, positions.Count - 1);
        return fhbArcs;
    }
    /// <summary>
    /// Negative indexes count from the end: -1 is the last point, -2 the one before.
    /// </summary>
    public Vector2 GetV2(int index)
    {
        if (index < 0)
        {//後ろから数える
            return positions[GetCount() + index];
        }
        else
        {
            return positions[index];
        }
    }
    public float GetDir(int index)
    {

        return directions[index];
    }
    public int GetCount()
    {
        return positions.Count;
    }
    /// <summary>
    /// Counts points from startIndex on while the absolute summed signed turn stays within
    /// straightRangeArg; the start point counts, so the result is at least 1.
    /// </summary>
    public int GetStraightNodeCount(int startIndex, float straightRangeArg)
    {
        int nodeCount = 1;
        float dirA = directions[startIndex + 1];
        float dirB = 0f;
        float totalLR = 0f;
        for (int i = startIndex + 1; i < positions.Count - 1; i++)
        {
            dirB = directions[i + 1];
            totalLR += ComCs.GetLR(dirA, dirB);
            if (Mathf.Abs(totalLR) <= straightRangeArg)
            {
                dirA = dirB;
                nodeCount++;
            }
            else
            {
                break;
            }
        }
        return nodeCount;
    }

    public LINE_TYPE GetLineType()
    {
        return lineType;
    }
    /// <summary>
    /// Each handle leaves its end point at an angle to the chord, from GetHandleRadian, with a
    /// length that lifts it to the height from GetHandleTop.
    /// </summary>
    public Vector3[] GetHandlePositions()
    {
        float RL = (lineType == LINE_TYPE.LEFT) ? 1f : -1f;
        float dir = ComCs.GetDirection(positions[0], positions[positions.Count - 1]);
        float top = GetHandleTop(dir);

        float rad00 = GetHandleRadian(true);
        float dir00 = ComCs.GetRadianAdd(dir, rad00 * -RL);
        // The length is chosen so the handle's height above the chord equals top; e.g. top 3 at an
        // angle of π/6 gives 3 / 0.5 = 6.
        float l00 = top / Mathf.Sin(rad00);
        Vector3 v00 = ComCs.GetPosition(positions[0], l00, dir00);

        float rad01 = GetHandleRadian(false);
        // The end handle starts along the reversed chord and turns with the opposite sign, so both
        // handles lean to the same side of the chord.
        float dir01 = ComCs.GetRadianAdd(
            ComCs.GetRadianAdd(dir, Mathf.PI), rad01 * RL);
        float l01 = top / Mathf.Sin(rad01);
        Vector3 v01 = ComCs.GetPosition(positions[positions.Count - 1], l01, dir01);
        return new Vector3[] { v00, v01 };
    }
    public void SetV2(int index, Vector2 position)
    {
        if (index < 0)
        {//後ろから数える
            positions[GetCount() + index] = ComCs.CloneVector(position);
        }
        else
        {
            positions[index] = ComCs.CloneVector(position);
        }
    }
    public void AddPositionDirection(Vector2 position, float direction)
    {
        positions.Add(ComCs.CloneVector(position));
        directions.Add(positions.Count - 1, direction);
    }
    public void InsertTopNode(Vector2 firstNodePosition, float direction)
    {
        int count = positions.Count;
        // Directions shift up one key from the back so none is overwritten before it moves; e.g.
        // {1:a, 2:b} becomes {1:d, 2:a, 3:b}.
        directions.Add(count, directions[count - 1]);
        for (int i = count - 1; 1 < i; i--)
        {
            directions[i] = directions[i - 1];
        }
        directions[1] = direction;
        positions.Insert(0, firstNodePosition);
    }
    /// <summary>
    /// Starts a fresh single-point arc with no directions and type OTHER, keeping only the two
    /// given flags.
    /// </summary>
    private void Init(Vector2 positionArg, bool sharpDivided, bool dirChanging)
    {
        this.sharpDivided = sharpDivided;
        this.dirChanging = dirChanging;
        positions = new List<Vector2>();
        positions.Add(ComCs.CloneVector(positionArg));
        directions.Clear();
        lineType = LINE_TYPE.OTHER;
    }
    /// <summary>
    /// Result is the angle at this end between the chord and the first step, plus half of what the
    /// adjoining bend falls short of a straight line.
    /// </summary>
    private float GetHandleRadian(bool prev)
    {
        //prev
        //  |
        //  0 ->[1]->......
        //other
        //  |
        //...->[0]   
        Vector2 self = Vector2.zero;
        Vector2 selfNext = Vector2.zero;
        Vector2 other = Vector2.zero;
        Vector2 otherNext = Vector2.zero;

        FhbArc otherArc = null;
        Vector2 otherPrev = Vector2.zero;
        bool lastIsLRChange = false;
        if (prev)
        {
            self = positions[0];
            selfNext = positions[1];
            other = positions[positions.Count - 1];

            otherArc = prevFhbArc;
            if (otherArc != null)
            {
                otherPrev = otherArc.positions[otherArc.positions.Count - 2];
                // A join at a direction change or a sharp split keeps the handle on the piece's
                // own first step, with no added bend.
                lastIsLRChange = dirChanging || sharpDivided;
            }
            else
            {
                otherNext = positions[2];
            }
        }
        else
        {
            self = positions[positions.Count - 1];
            selfNext = positions[positions.Count - 2];
            other = positions[0];

            otherArc = nextFhbArc;
            if (otherArc != null)
            {
                otherPrev = otherArc.positions[1];
                lastIsLRChange = otherArc.dirChanging || otherArc.sharpDivided;
            }
            else
            {
                otherNext = positions[positions.Count - 3];
            }
        }

        float angleBase = ComCs.GetAngle(other, self, selfNext);
        float angleExtend = 0.0f;

        // With no neighbour, the bend at the next inner point is used, which needs at least three
        // points.
        if (otherArc == null)
        {//other == null
            angleExtend = (Mathf.PI - ComCs.GetAngle(self, selfNext, otherNext)) / 2;
        }
        else
        {
            if (!lastIsLRChange)
            {
                angleExtend = (Mathf.PI
                    - ComCs.GetAngle(selfNext, self, otherPrev)) / 2;
            }
        }
        return angleBase + angleExtend;
    }
    /// <summary>
    /// Takes the largest absolute y among the points ComCs.GetHorizontalPositions gives for the
    /// negated chord angle; dividing by 0.75 suits a cubic Bézier, whose midpoint reaches 0.75 of
    /// its two handles' height.
    /// </summary>
    private float GetHandleTop(float radian)
    {
        //線分sの傾きを変更させたときのy値の最大値。
        List<float> yAll = new List<float>();
        foreach (Vector2 item in ComCs.GetHorizontalPositions(positions, radian * -1))
        {
            yAll.Add(Mathf.Abs(item.y));
        }
        return yAll.Max() / 0.75f;
    }
    /// <summary>
    /// Sums the signed turns between consecutive steps; needs at least two points.
    /// </summary>
    private float GetTotalLR()
    {
        float totalLR = 0f;
        float dirA = directions[1];
        float dirB = 0f;
        for (int i = 1; i < positions.Count - 1; i++)
        {
            dirB = directions[i + 1];
            totalLR += ComCs.GetLR(dirA, dirB);
            dirA = dirB;
        }
        return totalLR;
    }

}
