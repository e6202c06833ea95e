/*
 * Rounds the corner at a path node with an arc of the given radius that is tangent to the edges
 * leading to its previous and next nodes. The constructor builds a sorted angle table and calls
 * SetArcBeginEnd, which derives the arc centre and the two tangent points. GetArcSegment then
 * samples angles around that centre from begin to end. SetArcBeginEnd must run again after the
 * nodes move, and enabledR tells whether an arc exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArcLineCs
{
    private GameObject node;
    public float radius;
    public bool enabledR;
    private float lr;
    private Vector3 center;
    private Vector3 begin;
    private Vector3 end;
    private float[] radAscList;//rad:0~Math.PI*2で昇順に二周分のリスト

    public ArcLineCs(GameObject node, float radius)
    {
        this.node = node;
        this.radius = radius;
        // Table resolution grows with the radius: radius 25 gives 12 * 3 * 2 = 72 steps of 5
        // degrees.
        var stepCount = 12 * int.Parse(Mathf.Ceil(radius / 10.0f).ToString()) * 2;
        radAscList = new float[stepCount * 2 + 1];
        // After this loop and the two assignments below, the array holds 0 up to 2π, then one step
        // up to 2π again, so a sweep can run past 2π without wrapping indices.
        for (var i = 0; i < stepCount; i++)
        {
            radAscList[i] = Mathf.PI * 2.0f * ((float)i / stepCount);
            radAscList[i + stepCount] = radAscList[i];
        }
        radAscList[stepCount] = Mathf.PI * 2;
        radAscList[stepCount * 2] = Mathf.PI * 2;

        SetArcBeginEnd();
    }

    public float LR
    {
        get
        {
            return this.lr;
        }
    }

    public Vector3 Center
    {
        get
        {
            return this.center;
        }
    }

    public Vector3 Begin
    {
        get
        {
            return this.begin;
        }
    }

    public Vector3 End
    {
        get
        {
            return this.end;
        }
    }

    /*
     * 円弧ラインの開始点、終了点、中心を算出する
     */
    public void SetArcBeginEnd()
    {


        var nodePrev = this.node.GetComponent<NodeCS>().PrevNode;
        var nodeNext = this.node.GetComponent<NodeCS>().NextNode;


        // Without both neighbours there is no corner, so no arc is made.
        if (nodePrev == null || nodeNext == null)
        {
            this.enabledR = false;
            return;
        }
        var result = false;
        this.lr = ComCs.GetLR(nodePrev.transform.position, this.node.transform.position, nodeNext.transform.position);
        // A zero cross product means the three nodes are collinear, and enabledR then stays false.
        if (this.lr != 0)
        {
            var xJ = nodePrev.transform.position.x;
            var yJ = nodePrev.transform.position.y;
            var xII = this.node.transform.position.x;
            var yII = this.node.transform.position.y;
            var xL = nodeNext.transform.position.x;
            var yL = nodeNext.transform.position.y;

            var th1 = Mathf.Atan2(yJ - yII, xJ - xII);
            var th2 = Mathf.Atan2(yL - yII, xL - xII);
            // Half the corner angle, signed by the turn so that th1 + halfAngle points along the
            // bisector between the two edges.
            var halfAngle = Mathf.Abs(th2 - th1);
            if (Mathf.PI < halfAngle)
            {
                halfAngle = 2 * Mathf.PI - halfAngle;
            }
            halfAngle /= 2;
            if (this.lr < 0)
            {
                halfAngle *= -1;
            }
            var radian = th1 + halfAngle;
            // rT is the distance from the corner to each tangent point along the edges, and rC is
            // the distance to the centre along the bisector. A right-angle corner with radius 10
            // gives half angle π/4, rT = 10 and rC about 14.14.
            var rT = this.radius / Mathf.Tan(Mathf.Abs(halfAngle));
            var rC = this.radius / Mathf.Sin(Mathf.Abs(halfAngle));
            var iiCl = ComCs.CloneVector(this.node.transform.position);
            this.center = ComCs.GetPosition(iiCl, rC, radian);
            this.begin = ComCs.GetPosition(iiCl, rT, th1);
            this.end = ComCs.GetPosition(iiCl, rT, th2);

            result = true;
        }
        this.enabledR = result;
    }

    public List<float>GetArcSegment()
    {
        //左周りか右周りか
        var ascending = this.lr < 0;

        var beginRad = ComCs.GetDirection(this.center, this.begin);
        var endRad = ComCs.GetDirection(this.center, this.end);
        var result = new List<float>();
        var fromRad = ascending ? beginRad : endRad;
        var toRad = ascending ? endRad : beginRad;
        // isLine false means the sweep wraps past 2π, and the second lap of the table covers that
        // part.
        var isLine = fromRad < toRad;

        var collecting = false;
        foreach (var nowRad in radAscList)
        {
            // Table angles are skipped until one exceeds fromRad, and from then on each is
            // collected until one passes toRad. Example: fromRad 6.0 and toRad 0.3 collect the
            // values above 6.0, then 2π, then the second-lap values up to 0.3.
            if (fromRad < nowRad)
            {
                collecting = true;
            }
            if (collecting)
            {
                if ((isLine && toRad < nowRad) || (!isLine && toRad < nowRad && nowRad < fromRad))
                {
                    break;
                }
                else if (ascending)
                {
                    result.Add(nowRad);
                }
                else
                {
                    // When ascending is false the sweep runs from endRad, so the angles are inserted
                    // at the front and the list still runs from beginRad to endRad.
                    result.Insert(0, nowRad);
                }
            }
        }

        //頭と終尾に"本来の点～最も近い点"を追加
        result.Insert(0, beginRad);
        result.Add(endRad);

        return result;
    }

}
