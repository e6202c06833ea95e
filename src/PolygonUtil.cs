/*
 * Builds a closed, flat triangle mesh from 2D outlines. The outline that holds the highest point
 * becomes the outer boundary, and every other outline becomes a hole. The constructor copies all
 * outline points into one front list and records the boundary edges. It then greedily adds
 * interior diagonals that cross nothing, so the edge set splits the region into triangles. Next it
 * centres the points, makes a front copy at minus half the thickness and a mirrored back copy at
 * plus half, and stitches side quads along every outline. Front triangles are found by matching
 * three edges that close a loop, and back triangles reuse them through the index mirror.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PolygonUtil
{
    public List<int[]> PolygonSegments { get { return polygonSegments; } }

    public List<Vector3> Vertices { get { return vertices; } }

    public List<List<int>> SideTriangles { get { return sideTriangles; } }

    public List<List<int>> FrontTriangles { get { return frontTriangles; } }

    public List<List<int>> BackTriangles { get { return backTriangles; } }

    /// <summary>
    /// Edges stored as pairs of frontVertices indices: the outline edges first, then the accepted
    /// diagonals. Triangles are later read from this set.
    /// </summary>
    List<int[]> polygonSegments = new List<int[]>();

    /// <summary>
    /// All outline points in build order: the outer outline first, then each hole reversed. Every
    /// index in polygonSegments points into this list.
    /// </summary>
    List<Vector3> frontVertices = new List<Vector3>();

    /// <summary>
    /// Holds the front copies at indices 0 to N-1, followed by the back copies in reverse, so the
    /// back copy of front index k sits at 2N-1-k.
    /// </summary>
    List<Vector3> vertices = new List<Vector3>();

    List<List<int>> sideTriangles = new List<List<int>>();

    List<List<int>> frontTriangles = new List<List<int>>();

    List<List<int>> backTriangles = new List<List<int>>();

    /// <summary>
    /// Point count of each outline, in the order its points were appended. Used to walk each
    /// outline's edges when building the sides.
    /// </summary>
    List<int> nodesCount = new List<int>();

    /// <summary>
    /// Hole outlines as stored, in reversed order. Used to reject diagonals whose midpoint falls
    /// inside a hole.
    /// </summary>
    List<List<Vector3>> innerPaths = new List<List<Vector3>>();

    /// <summary>
    /// Equals 2N-1, the base used to map a front index to its back copy.
    /// </summary>
    int lastVerticesIndex;

    List<Vector3> outerPath;

    public PolygonUtil (List<List<Vector3>> paths, float thick)
    {
        // add vertices into polygon

        frontVertices.Clear();

        nodesCount.Clear();

        innerPaths.Clear();

        // 一番上のポリゴンを先にする
        int outerIndex = 0;
        // Starts from the first point's y and switches to any outline that owns a strictly higher
        // point. On a tie the earlier outline stays outer.
        float maxY = paths[0][0].y;
        for (int i = 0; i < paths.Count; i++)
        {
            for (int j = 0; j < paths[i].Count; j++)
            {
                if (maxY < paths[i][j].y)
                {
                    maxY = paths[i][j].y;
                    outerIndex = i;
                }
            }
        }

        outerPath = paths[outerIndex];
        // The outer outline's count comes first in nodesCount, matching its points coming first in
        // frontVertices.
        nodesCount.Add(outerPath.Count);

        frontVertices.Add(ComCs.CloneVector(outerPath[0]));

        // Each new point is joined to the one before it, and AddEdges(0) after the loop closes the
        // ring from the last point back to index 0.
        for (int i = 1; i < outerPath.Count; i++)
        {
            frontVertices.Add(ComCs.CloneVector(outerPath[i]));

            AddEdges(frontVertices.Count - 2);
        }

        AddEdges(0);

        // 一番上のポリゴン以外の処理
        foreach (var path in paths)
        {
            // Compared by reference, so only the chosen outer list is skipped, even if another
            // outline has equal points.
            if (outerPath != path)
            {
                nodesCount.Add(path.Count);
                var innerPath = new List<Vector3>();
                // Holes are stored from last point to first, which reverses their winding relative
                // to the input.
                var v = ComCs.CloneVector(path[path.Count - 1]);
                innerPath.Add(v);
                frontVertices.Add(v);


                for (int i = path.Count - 2; 0 <= i; i--)
                {
                    v = ComCs.CloneVector(path[i]);
                    innerPath.Add(v);

                    frontVertices.Add(v);
                    AddEdges(frontVertices.Count - 2);
                }

                innerPaths.Add(innerPath);

                // Closes the hole ring. frontVertices.Count - path.Count is the hole's first index
                // in frontVertices.
                AddEdges(frontVertices.Count - path.Count);
            }
        }

        // Tries each pair i<n as a diagonal. AddPolygonSegment keeps only new edges that cross no
        // kept edge and lie inside the region, so the order of the tries decides which
        // triangulation results.
        for (int i = 0; i < frontVertices.Count - 2; i++)
        {
            for (int n = i + 1; n < frontVertices.Count; n++)
            {
                AddPolygonSegment(new int[] { i, n });
            }
        }

        // Built only after all edges exist, so indices into frontVertices carry over unchanged to
        // the front half.
        vertices = GetVertices(thick);

        lastVerticesIndex = vertices.Count - 1;

        int tmpIndex = 0;

        // tmpIndex is the first index of the current outline. For example, an outer outline of 4
        // points and a hole of 3 give ranges 0..3 and 4..6, and the last call of each joins the
        // final point back to the first.
        foreach (var p in nodesCount)
        {
            for (int i = 0; i < p - 1; i++)
            {
                sideTriangles.AddRange(GetSideTriangles(tmpIndex + i, tmpIndex + i + 1));
            }
            sideTriangles.AddRange(GetSideTriangles(tmpIndex + p - 1, tmpIndex));
            tmpIndex += p;
        }

        frontTriangles = GetTrianglesIndex();

        // Each back triangle uses the mirrored indices in reversed order, so it faces the other
        // way. Insert(0) also reverses the order of the list.
        foreach (var list in frontTriangles)
        {
            var newList = new List<int>();
            newList.Add(lastVerticesIndex - list[2]);
            newList.Add(lastVerticesIndex - list[1]);
            newList.Add(lastVerticesIndex - list[0]);
            backTriangles.Insert(0, newList);
        }
    }
    private List<Vector3> GetVertices(float thick)
    {
        // vectorをshapeの中心に移動

        var t = ComCs.GetTBLR(frontVertices);

        // Subtracting t[3] and half of t[2]-t[3] moves x by the midpoint of t[3] and t[2].
        // Likewise y is moved by the midpoint of t[1] and t[0].
        var distanceY = t[0] - t[1];
        var distanceX = t[2] - t[3];

        var halfThick = thick / 2;
        var vs = new List<Vector3>();

        var vs2 = new List<Vector3>();
        foreach (var v in frontVertices)
        {
            var newV = new Vector3(
                v.x - t[3] - distanceX / 2, v.y - t[1] - distanceY / 2, v.z);
            var newV2 = ComCs.CloneVector(newV);
            newV.z = -halfThick;
            newV2.z = halfThick;
            vs.Add(newV);
            // Back copies are inserted at the head of vs2, so after AddRange the back of front
            // index 0 is the very last vertex.
            vs2.Insert(0, newV2);
        }
        vs.AddRange(vs2);
        return vs;
    }

    /// <summary>
    /// Joins prevIndex to the most recently appended point, so it must be called right after that
    /// point is added.
    /// </summary>
    void AddEdges(int prevIndex)
    {
        polygonSegments.Add(new[] { prevIndex, frontVertices.Count - 1 });
    }

    List<List<int>> GetSideTriangles(int front_1, int front_2)
    {
        return GetSideTriangles(lastVerticesIndex, front_1, front_2);
    }

    /// <summary>
    /// Returns one side quad split into two triangles: (front_2, front_1, back_1) and then (back_1,
    /// back_2, front_2). For example, lastIndex 7 with fronts 0 and 1 gives backs 7 and 6,
    /// producing (1,0,7) and (7,6,1).
    /// </summary>
    public List<List<int>> GetSideTriangles(int lastIndex, int front_1, int front_2)
    {

        int back_1 = lastIndex - front_1;
        int back_2 = lastIndex - front_2;

        List<int> newList_1 = new List<int>();
        newList_1.Add(back_1);
        newList_1.Add(back_2);
        newList_1.Add(front_2);

        List<int> newList_2 = new List<int>();
        newList_2.Add(front_2);
        newList_2.Add(front_1);
        newList_2.Add(back_1);

        var ret = new List<List<int>>();

        ret.Add(newList_2);
        ret.Add(newList_1);

        return ret;
    }

    /// <summary>
    /// Takes each pair of edges that share a point and checks for a third edge joining their free
    /// ends. Each hit is sorted and its winding set by ComCs.IsLeftPolygon. It is kept only if it
    /// is not already listed and no other front point lies inside it. Every triangle is met several
    /// times through different edge pairs, which is why the duplicate check is needed.
    /// </summary>
    List<List<int>> GetTrianglesIndex()
    {
        var returnList = new List<List<int>>();
        foreach (var s1 in polygonSegments)
        {
            foreach (var s2 in polygonSegments)
            {
                int tmpIndex_1 = -1;
                int tmpIndex_2 = -1;
                int tmpIndex_3 = -1;

                // Compares array references, so an edge is never paired with itself.
                if (s1 != s2)
                {
                    if (s1[0] == s2[0])
                    {
                        tmpIndex_1 = s1[0];
                        tmpIndex_2 = s1[1];
                        tmpIndex_3 = s2[1];

                    }
                    else if (s1[0] == s2[1])
                    {
                        tmpIndex_1 = s1[0];
                        tmpIndex_2 = s1[1];
                        tmpIndex_3 = s2[0];
                    }
                    else if (s1[1] == s2[0])
                    {
                        tmpIndex_1 = s1[1];
                        tmpIndex_2 = s1[0];
                        tmpIndex_3 = s2[1];
                    }
                    else if (s1[1] == s2[1])
                    {
                        tmpIndex_1 = s1[1];
                        tmpIndex_2 = s1[0];
                        tmpIndex_3 = s2[0];
                    }
                }

                // tmpIndex_1 is the shared point and the other two are the free ends. A value of
                // -1 means the two edges share no point.
                if (tmpIndex_1 != -1)
                {
                    foreach (var s3 in polygonSegments)
                    {
                        if (s1 != s3 && s2 != s3)
                        {
                            if ((tmpIndex_2 == s3[0] && tmpIndex_3 == s3[1]) ||
                                (tmpIndex_2 == s3[1] && tmpIndex_3 == s3[0]))
                            {
                                var newPoints = new List<int> { tmpIndex_1, tmpIndex_2, tmpIndex_3 };
                                // Sorting first gives every copy of a triangle the same order, so
                                // the winding test and the duplicate check see identical lists.
                                newPoints.Sort();

                                // 3点から外積を求めて、カウンタークロックか時計回りにする
                                var newPolygon = new List<Vector3>();
                                newPolygon.Add(frontVertices[newPoints[0]]);
                                newPolygon.Add(frontVertices[newPoints[1]]);
                                newPolygon.Add(frontVertices[newPoints[2]]);

                                if (ComCs.IsLeftPolygon(newPolygon))
                                {
                                    newPoints.Reverse();
                                }

                                // 追加するかどうかをチェック
                                bool addFlag = true;
                                foreach (var polygonPoints in returnList)
                                {
                                    if (polygonPoints[0] == newPoints[0] &&
                                        polygonPoints[1] == newPoints[1] &&
                                        polygonPoints[2] == newPoints[2])
                                    {
                                        addFlag = false;
                                        break;
                                    }
                                }

                                if (addFlag)
                                {
                                    // 他の点が含まれるポリゴンはやめる
                                    var tmpPolygon = new List<Vector3>();
                                    tmpPolygon.Add(frontVertices[newPoints[0]]);
                                    tmpPolygon.Add(frontVertices[newPoints[1]]);
                                    tmpPolygon.Add(frontVertices[newPoints[2]]);
                                    for (int i = 0; i < frontVertices.Count; i++)
                                    {
                                        if (!newPoints.Contains(i))
                                        {
                                            if (ComCs.IsPointInPolygon(frontVertices[i], tmpPolygon))
                                            {
                                                addFlag = false;
                                                break;
                                            }
                                        }
                                    }

                                    // A triangle inside a hole (a three-point hole's own edges) is
                                    // no part of the plate.
                                    var triangleCenter = (tmpPolygon[0] + tmpPolygon[1] + tmpPolygon[2]) / 3;
                                    foreach (var path in innerPaths)
                                    {
                                        if (ComCs.IsPointInPolygon(triangleCenter, path))
                                        {
                                            addFlag = false;
                                        }
                                    }

                                    if (addFlag) returnList.Add(newPoints);
                                }
                            }
                        }
                    }
                }
            }
        }

        return returnList;

    }

    /// <summary>
    /// Returns false and adds nothing in these cases: the same ordered pair already exists, the new
    /// edge meets a kept edge that shares none of its ends, or its midpoint lies outside the outer
    /// outline or inside a hole. Edges that share an endpoint are not tested for crossing, since
    /// they touch at that point anyway.
    /// </summary>
    bool AddPolygonSegment(int[] newSegment)
    {
        foreach (var seg in polygonSegments)
        {
            if (seg[0] == newSegment[0] && seg[1] == newSegment[1])
            {
                // 同じの
                return false;
            }
        }

        var v_1 = frontVertices[newSegment[0]];
        var v_2 = frontVertices[newSegment[1]];

        foreach (var seg in polygonSegments)
        {
            if (seg[0] != newSegment[0] && seg[0] != newSegment[1] && seg[1] != newSegment[0] && seg[1] != newSegment[1] && ComCs.IsInteresection(v_1, v_2, frontVertices[seg[0]], frontVertices[seg[1]]))
            {
                return false;
            }
        }

        // はみだしてないかチェック
        var centerPos = ComCs.GetCenter(v_1, v_2);

        if (!ComCs.IsPointInPolygon(centerPos, outerPath))
        {
            return false;
        }

        foreach (var path in innerPaths)
        {
            if (ComCs.IsPointInPolygon(centerPos, path))
            {
                return false;
            }
        }

        polygonSegments.Add(newSegment);

        return true;
    }
}
