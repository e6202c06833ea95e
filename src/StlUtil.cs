/*
 * Writes the mesh from a PolygonUtil as ASCII STL text: a solid header, facets for the sides, the
 * front and the back, then endsolid. GetStlLines(PolygonUtil) stores the mesh in a field that the
 * other methods read, so it must run before the parameterless overloads.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class StlUtil
{
    PolygonUtil polygonUtil;

    public string GetStlLines(PolygonUtil polygon)
    {
        polygonUtil = polygon;

        var ret = "";
        foreach (var s in GetStlLines())
        {
            ret += s + "\r\n";
        }
        return ret;
    }

    public List<string> GetStlLines()
    {
        var ret = new List<string>();

        var facet = "";

        ret.Add("solid \"stl\"");

        var firstOfQuad = false;

        // Vertices.Count serves as the side-triangle count. Each outline point gives one quad of
        // two triangles and also two vertices, so both totals equal 2N. The normal is computed
        // only for the first triangle of each quad and reused for the second, since both lie in
        // one plane.
        for (int i = 0; i < polygonUtil.Vertices.Count; i++)
        {

            firstOfQuad = !firstOfQuad;
            if (firstOfQuad) facet = GetFacet(polygonUtil.SideTriangles[i]);
            ret.AddRange(GetTriangleLins(polygonUtil.SideTriangles[i], facet));
        }

        // The front is flat, so the normal of its first triangle serves every front facet, and
        // FrontTriangles must not be empty. The back is handled the same way.
        facet = GetFacet(polygonUtil.FrontTriangles[0]);
        foreach (var t in polygonUtil.FrontTriangles)
        {
            ret.AddRange(GetTriangleLins(t, facet));
        }

        facet = GetFacet(polygonUtil.BackTriangles[0]);
        foreach (var t in polygonUtil.BackTriangles)
        {
            ret.AddRange(GetTriangleLins(t, facet));
        }

        ret.Add("endsolid");

        return ret;
    }

    public List<string> GetTriangleLins(List<int> triangle, string facet)
    {
        var ret = new List<string>();
        ret.Add(facet);
        ret.Add("    outer loop");

        ret.Add(GetVertexText(polygonUtil.Vertices[triangle[0]]));
        ret.Add(GetVertexText(polygonUtil.Vertices[triangle[1]]));
        ret.Add(GetVertexText(polygonUtil.Vertices[triangle[2]]));

        ret.Add("    endloop");
        ret.Add("  endfacet");

        return ret;
    }

    string GetVertexText(Vector3 position)
    {
        var x = position.x;
        var y = position.y;
        var z = position.z;

        var ret = "      vertex" + " " +
                x.ToString(CultureInfo.InvariantCulture) + " " +
                y.ToString(CultureInfo.InvariantCulture) + " " +
                z.ToString(CultureInfo.InvariantCulture);

        return ret;
    }

    public string GetFacet(List<int> triangle)
    {
        var normal =
            ComCs.GetNormalUnitVector(polygonUtil.Vertices[triangle[0]],
            polygonUtil.Vertices[triangle[1]],
            polygonUtil.Vertices[triangle[2]]);

        var ret = "  facet normal " + normal.x.ToString(CultureInfo.InvariantCulture) + " " + normal.y.ToString(CultureInfo.InvariantCulture) + " " + normal.z.ToString(CultureInfo.InvariantCulture);

        return ret;
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
