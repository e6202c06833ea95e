/*
 * Collects every frame, cross and path segment into one discrete Vectrosity line with a colour and
 * width per segment, then draws it in 3D. Clear must come before a new set of SetSegment calls,
 * since it empties the buffers and puts the board frame back first.
 */
using UnityEngine;
using Vectrosity;
using System.Collections.Generic;



public class LineDrawer
{
    private VectorLine vectorLine;

    private const float LineWidth3 = 1;
    private const float LineZ = -0.01f;
    private const float pathNormalLineWidth =  3f;
    private List<Color32> colors;
    private List<float> widths;
    private float left;
    private float right;
    private float bottom;
    private float top;
     
    public LineDrawer(float halfWidth, float halfHeight)
    {
        this.left = -halfWidth;
        this.right = halfWidth;
        // top is the negative half-height and bottom the positive one, so the frame spans y from
        // -halfHeight to halfHeight.
        this.top = -halfHeight;
        this.bottom = halfHeight;
        this.vectorLine = new VectorLine("Line", new List<Vector3>(), pathNormalLineWidth, LineType.Discrete, Joins.None);
        this.colors = new List<Color32>();
        this.widths = new List<float>();
    }

    /// <summary>
    /// Adds two points and one colour and width, keeping one colour and one width for each pair of
    /// points, as a discrete line needs.
    /// </summary>
    public void SetSegment(Vector3 node1, Vector3 node2, float width, Color32 color)
    {
           
            this.vectorLine.points3.Add(node1);
            this.vectorLine.points3.Add(node2);
            this.colors.Add(color);
            this.widths.Add(width);

    }

    public void SetSegment(GameObject node1, GameObject node2, float width, Color32 color)
    {
        this.SetSegment(node1.transform.position, node2.transform.position, width, color);
    }

    public void Draw()
    {
        /////////何故かエラーが回避時 ?????????
        if (1 < this.vectorLine.points3.Count)
        {
            // Both lists hold one entry per segment, which is half the point count.
            vectorLine.SetColors(this.colors);
            vectorLine.SetWidths(this.widths);
        }
        vectorLine.Draw3D();
    }

    #region grid
    /// <summary>
    /// Four frame lines go in at z -0.01 and width 1. For example, the frame alone gives 8 points,
    /// and with gridOn a cross through the origin makes 12.
    /// </summary>
    public void Clear( bool gridOn)
    {
        this.colors.Clear();
        this.widths.Clear();
        this.vectorLine.points3.Clear();
        this.SetSegment(
            new Vector3(left, top, LineZ),
            new Vector3(right, top, LineZ),
            LineWidth3,
            ComCs.colors[ComCs.COLORS.GridLine]);
        this.SetSegment(
            new Vector3(left, bottom, LineZ),
            new Vector3(right, bottom, LineZ),
            LineWidth3,
            ComCs.colors[ComCs.COLORS.GridLine]);
        this.SetSegment(
            new Vector3(left, bottom, LineZ),
            new Vector3(left, top, LineZ),
            LineWidth3,
            ComCs.colors[ComCs.COLORS.GridLine]);
        this.SetSegment(
            new Vector3(right, bottom, LineZ),
            new Vector3(right, top, LineZ),
            LineWidth3,
            ComCs.colors[ComCs.COLORS.GridLine]);

        if (gridOn)
        {
            Vector3 center = Vector3.zero;
            this.SetSegment(
                new Vector3(left, center.y, LineZ),
                new Vector3(right, center.y, LineZ),
                LineWidth3,
                ComCs.colors[ComCs.COLORS.GridLine]);
            this.SetSegment(
                new Vector3(center.x, bottom, LineZ),
                new Vector3(center.x, top, LineZ),
                LineWidth3,
                ComCs.colors[ComCs.COLORS.GridLine]);
        }
    }


    #endregion

    public string GetVectorLineCount()
    {
        // Returns the point count with a prefix, for example "_draw_8" after a frame-only Clear.
        return "_draw_" + this.vectorLine.points3.Count.ToString();
    }

}
