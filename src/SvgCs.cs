/*
 * Turns a layer's paths into SVG path text, optionally tiled as a grid of copies. The constructor
 * reads the grid size and measures the drawing twice: once for a single copy to get the tile step,
 * and once across the whole grid to get the overall size and offsets. GetSVG then walks the grid
 * and sets the current tile offset in startX and startY. GetVectorString adds that offset to every
 * coordinate written by AddNewPath, and flips and shifts y so the top of the drawing lands at
 * zero.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class SvgCs
{
    #region member

    Layer layer;

    /// <summary>
    /// marginX is minus the smallest x over all tiles, and marginY is the largest y of the drawing.
    /// GetVectorString adds both so the output starts at zero on each axis.
    /// </summary>
    float marginX;
    float marginY;
    float width;
    float height;
    /// <summary>
    /// The larger of the tiled width and height, used to size a square header.
    /// </summary>
    float longEdge;

    /// <summary>
    /// Offset of the tile being written. GetSVG sets it before each tile's paths.
    /// </summary>
    float startX;
    float startY;
    /// <summary>
    /// Width and height of one copy of the drawing, which is the step between tiles.
    /// </summary>
    float firstW;
    float firstH;
    int xCount = 1;
    int yCount = 1;

    #endregion

    public SvgCs(Layer layer, string xyc)
    {
        // 余白の計算

        xCount = 1;
        yCount = 1;

        // A grid code such as "-3-2" splits into "", "3" and "2", giving 3 columns and 2 rows. Any
        // other text keeps a single copy, and non-numeric parts make int.Parse throw.
        if (4 <= xyc.Length && xyc.Substring(0, 1) == "-")
        {
            string[] splArr = xyc.Split('-');
            if (splArr.Length == 3)
            {
                xCount = int.Parse(splArr[1]);
                yCount = int.Parse(splArr[2]);
            }
        }

        this.layer = layer;

        var xList = new List<float>();
        var yList = new List<float>();
        var minXList = new List<float>();
        var topYList = new List<float>();
        var maxXList = new List<float>();
        var bottomYList = new List<float>();

        // xList and yList are not cleared per path, so each entry holds the bounds of all paths so
        // far and the last entry covers the whole drawing. A first path with no nodes makes Min
        // throw.
        foreach (var path in this.layer.GetAllPaths())
        {
            foreach (var node in path.Nodes)
            {
                xList.Add(node.transform.position.x);
                yList.Add(node.transform.position.y);
            }
            minXList.Add(xList.Min());
            topYList.Add(yList.Max());
            maxXList.Add(xList.Max());
            bottomYList.Add(yList.Min());
        }
        marginY = topYList.Max();

        // Example: x from -1 to 9 and y from 0 to 5 give firstW 10 and firstH 5.
        firstW = Mathf.Abs(maxXList.Max() - minXList.Min());
        firstH = Mathf.Abs(topYList.Max() - bottomYList.Min());

        xList.Clear();
        yList.Clear();
        minXList.Clear();
        topYList.Clear();
        maxXList.Clear();
        bottomYList.Clear();

        // Repeats the measure over every tile shifted by its step. With the example above and a 3
        // by 2 grid, the width is 30 and the height 10.
        for (int x = 0; x < xCount; x++)
        {
            for (int y = 0; y < yCount; y++)
            {
                foreach (var path in this.layer.GetAllPaths())
                {
                    foreach (var node in path.Nodes)
                    {
                        xList.Add(node.transform.position.x + firstW * x);
                        yList.Add(node.transform.position.y + firstH * y);
                    }
                    minXList.Add(xList.Min());
                    topYList.Add(yList.Max());
                    maxXList.Add(xList.Max());
                    bottomYList.Add(yList.Min());
                }
            }
        }

        width = Mathf.Abs(maxXList.Max() - minXList.Min());
        height = Mathf.Abs(topYList.Max() - bottomYList.Min());

        longEdge = width < height ? height : width;
        marginX = -minXList.Min();
    }

    /// <summary>
    /// Square header of longEdge mm whose viewBox starts at -4 and spans longEdge+8, leaving four
    /// units of room on each side. Both start values are -4.
    /// </summary>
    public string GetViewFileHeader()
    {
        int m = -4;
        var width = longEdge.ToString(CultureInfo.InvariantCulture);
        var height = longEdge.ToString(CultureInfo.InvariantCulture);
        var viewX = m.ToString();
        var viewY = m.ToString();
        var viewW = (longEdge + m * -2).ToString(CultureInfo.InvariantCulture);
        var viewH = (longEdge + m * -2).ToString(CultureInfo.InvariantCulture);
        return
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"" + width + "mm\" height=\"" + height + "mm\"" +
            " viewBox=\"" + viewY + " " + viewX + " " + viewW + " " + viewH + "\"" +
            " version=\"1.1\">";
    }

    /// <summary>
    /// Fixed 600 mm square whose viewBox also spans 600 units, so one unit is one millimetre.
    /// </summary>
    public string GetDownLoadFileHeader()
    {
        var width = "600.0";
        var height = "600.0";
        var viewX = "0";
        var viewY = "0";
        var viewW = height;
        var viewH = width;
        return
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"" + width + "mm\" height=\"" + height + "mm\"" +
            " viewBox=\"" + viewY + " " + viewX + " " + viewW + " " + viewH + "\"" +
            " version=\"1.1\">";
    }

    public string GetSVG()
    {
        var vals = new List<string>();

        // A literal marker line stands where the svg opening tag would go; neither header method
        // is called here.
        vals.Add("searchHeader");

        // id runs across all tiles, so 2 tiles of 3 paths give ids p0 to p5. A path skipped for
        // having fewer than two nodes still uses up an id.
        var id = -1;

        for (int x = 0; x < xCount; x++)
        {
            for (int y = 0; y < yCount; y++)
            {
                startX = firstW * x;
                startY = firstH * y;

                for (int id_lp = 0; id_lp < layer.ListPath.Count; id_lp++)
                {
                    id++;
                    AddNewPath(vals, id, layer.ListPath[id_lp]);
                }
            }
        }

        vals.Add("</svg>");

        var text = "";
        foreach (var val in vals)
        {
            text += val + "\r\n";
        }

        return text;
    }

    void AddNewPath(List<string> vals, int id, PathCS path)
    {
        if (1 < path.Nodes.Count)
        {
            var idText = "p" + id.ToString();
            vals.Add("<path");
            vals.Add("id=\"" + idText + "\"");
            vals.Add("style =");
            vals.Add("\"");
            vals.Add("fill:none;");

            if (path.StrokeColor.Equals(Color.red))
                vals.Add("stroke:#FF0000;");
            else
                vals.Add("stroke:#0000FF;");

            vals.Add("stroke-width:0.001;");
            vals.Add("stroke-linecap:butt;");
            vals.Add("stroke-linejoin:miter;");
            vals.Add("stroke-opacity:1");

            vals.Add("\"");
            vals.Add("d=");
            vals.Add("\"");

            bool firstNode = true;
            foreach (var n in path.Nodes)
            {
                // When the first node is a curve node, the path starts at the last node so that
                // the first C segment runs from there into it.
                if (firstNode && path.IsBezierNode(n))
                {
                    vals.Add("M" + GetVectorString(path.Nodes[path.Nodes.Count - 1].transform.position));
                }

                // An arc node draws a move or line to the arc's Begin. It then adds an A command
                // with equal radii, no rotation, large-arc flag 0 and the sweep flag taken from
                // LR.
                if (path.arcList.ContainsKey(n))
                {
                    var radius = path.arcList[n].radius.ToString("0.000", CultureInfo.InvariantCulture);
                    var LR = path.arcList[n].LR > 0 ? "1" : "0";
                    var begin = GetVectorString(path.arcList[n].Begin);
                    var end = GetVectorString(path.arcList[n].End);

                    vals.Add(GetNodeText(firstNode, begin));
                    vals.Add("A" + radius + "," + radius + " 0 0 " + LR + " " + end);
                }
                else if (path.IsBezierNode(n))
                {
                    // A cubic segment ends at this node, with the two handle nodes as its control
                    // points.
                    var p1 = GetVectorString(n.transform.position);

                    var handle = path.GetHandle(n);

                    var p2_1 = GetVectorString(handle.Nodes[0].transform.position);
                    var p2_2 = GetVectorString(handle.Nodes[1].transform.position);
                    vals.Add("C" + p2_1 + " " + p2_2 + " " + p1);
                }
                else
                {
                    vals.Add(GetNodeText(firstNode, GetVectorString(n.transform.position)));
                }
                firstNode = false;
            }

            vals.Add(path.Closed ? "Z\"" : "\"");

            vals.Add("/>");
        }
    }

    string GetNodeText(bool firstNode, string nodeText)
    {
        if (firstNode)
        {
            return "M" + nodeText;
        }
        else
        {
            return "L" + nodeText;
        }
    }

    /// <summary>
    /// Shifts x by marginX and the tile offset. Negating y turns the upward axis into SVG's
    /// downward one, and marginY then puts the top at zero. Example: point (2, 5) with marginX 1
    /// and marginY 5 in the first tile gives "3.000,0.000".
    /// </summary>
    string GetVectorString(Vector3 v)
    {
        var x = (v.x + marginX + startX).ToString("0.000", CultureInfo.InvariantCulture);
        var y = (-v.y + marginY + startY).ToString("0.000", CultureInfo.InvariantCulture);
        return (x + "," + y);
    }
}
