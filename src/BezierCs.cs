/*
 * Describes one cubic Bezier segment of a path that ends at backNode and starts at backNode's
 * PrevNode, with its two control points taken from the begin and end nodes of a PathCS handle.
 * GetAH1AH2 gathers those four nodes in a fixed order, and GetBezierLines samples the curve from
 * them. Reverse swaps the handle ends and moves backNode back one node. The remaining methods
 * compute where a new handle point should be placed.
 */
using System.Collections.Generic;
using UnityEngine;

public class BezierCs
{

    public bool B2;

    private GameObject backNode;
    private PathCS handle;
    public PathCS Handle
    {
        get
        {
            return this.handle;
        }
    }

    public BezierCs(GameObject node, PathCS handle)
    {
        this.backNode = node;
        this.handle = handle;
        this.B2 = false;
    }

    public void ChangeNodeBack(GameObject node)
    {
        this.backNode = node;
    }

    /// <summary>
    /// The order is start anchor, first control, end anchor, second control, and GetBezierLines
    /// relies on it.
    /// </summary>
    public List<GameObject> GetAH1AH2()
    {
        var result = new List<GameObject>();
        result.Add(this.backNode.GetComponent<NodeCS>().PrevNode);
        result.Add(this.handle.GetBeginNode());
        result.Add(this.backNode);
        result.Add(this.handle.GetEndNode());

        return result;
    }
    /// <summary>
    /// ベジェの線を算出
    /// </summary>
    /// <param name="segmentLength">1のとき最大本数、0に近い時最小本数</param>
    /// <returns></returns>
    public List<Vector3> GetBezierLines(float segmentLength)
    {
        var lines = new List<Vector3>();

        var aH1H2 = GetAH1AH2();
        var B1 = aH1H2[0].transform.position;
        var B2 = aH1H2[1].transform.position;
        var B3 = aH1H2[2].transform.position;
        var B4 = aH1H2[3].transform.position;

        // The sample count is the summed anchor and handle distances times segmentLength, floored:
        // a total of 100 with 0.1 gives n = 10 and 11 points. When n is 0 or 1 the loop does not
        // run and only the two anchors are returned.
        var n = Mathf.FloorToInt((Vector3.Distance(B1, B3) + Vector3.Distance(B1, B2) + Vector3.Distance(B3, B4)) * segmentLength);

        var step01 = 1f / n;
        var step02 = 0f;
        var step03 = 0f;
        lines.Add(B1);
        for (var i = 1; i < n; i++)
        {
            step02 = step01 * i;
            step03 = 1f - step02;
            // Cubic Bernstein form with B1 and B3 as end points and B2 and B4 as control points,
            // where step02 is t and step03 is 1 - t; z is 0.
            lines.Add(new Vector3((B1.x * step03 * step03 * step03) + (B2.x * step02 * step03 * step03 * 3) + (B4.x * step02 * step02 * step03 * 3) + (B3.x * step02 * step02 * step02),
                                  (B1.y * step03 * step03 * step03) + (B2.y * step02 * step03 * step03 * 3) + (B4.y * step02 * step02 * step03 * 3) + (B3.y * step02 * step02 * step02)
                            , 0));
        }
        lines.Add(B3);

        return lines;
    }

    public void Reverse()
    {
        var temp = this.handle.Nodes[0];
        this.handle.Nodes[0] = this.handle.Nodes[1];
        this.handle.Nodes[1] = temp;
        // While the handle ends swap, backNode moves to its PrevNode, the other anchor of this
        // segment.
        this.backNode = this.backNode.GetComponent<NodeCS>().PrevNode;
    }

    /**
     * Vector3で返す
     * @param boolean		B2Coner     コーナーアンカーかどうか  
     * @param GameObject    nodePrevNext
     * @param GameObject	nodeAnchor	
     * @param GameObject	nodeOtherNode 
     * @return Vector3
     */
    public Vector3 GetB2HandlePosition(bool B2Coner, GameObject nodePrevNext, GameObject nodeAnchor, GameObject nodeOtherNode)
    {
        // The handle lies a quarter of the chosen distance away from nodeAnchor.
        var distance = ComCs.GetDistance(nodeAnchor, nodeOtherNode);
        float direction = 0;
        if (nodePrevNext != null)
        {
            if (B2Coner)
            {
                // For a corner anchor the distance is the shorter of the two neighbour distances.
                // The direction runs from nodePrevNext to a point that lies at nodePrevNext's
                // distance from the anchor, on the line toward nodeOtherNode.
                var distance1 = ComCs.GetDistance(nodeAnchor, nodePrevNext);
                var distance2 = ComCs.GetDistance(nodeAnchor, nodeOtherNode);
                distance = distance1 < distance2 ? distance1 : distance2;
                //コーナーアンカーの基準点とは違う方にアンカーがあるため、そのコーナーアンカーから繋がるアンカー方向に一度線を伸ばす
                var direction2 = ComCs.GetDirection(nodeAnchor, nodeOtherNode);
                var anchor = ComCs.GetPosition(nodeAnchor, distance1, direction2);
                direction = ComCs.GetDirection(nodePrevNext.transform.position, anchor);
            }
            else
            {
                // Otherwise the handle continues the line from nodePrevNext through the anchor.
                direction = ComCs.GetDirection(nodePrevNext, nodeAnchor);
            }
        }
        else
        {
            // Without a neighbour the handle points straight at nodeOtherNode.
            direction = ComCs.GetDirection(nodeAnchor, nodeOtherNode);
        }

        distance /= 4;

        return ComCs.GetPosition(nodeAnchor, distance, direction);
    }

    public Vector3 GetHandlePosition(GameObject nodeB1, GameObject nodeB2, float degrees)
    {
        // Placed a third of the B1–B2 distance from nodeB1, along the direction to nodeB2 turned
        // by degrees: 90 turns it a quarter turn counterclockwise.
        var d = ComCs.GetDistance(nodeB1, nodeB2);
        var h1l = d / 3;
        var h3r = ComCs.GetDirection(nodeB1, nodeB2);
        var radian = h3r + (degrees / 360 * 2 * Mathf.PI);
        var position = ComCs.GetPosition(nodeB1, h1l, radian);
        return position;

    }
}
