// Stand-in for the Vectrosity line-drawing library: a line keeps its points and colours for the
// host to show; widths and drawing itself are the renderer's part.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete, Points }
    public enum Joins { None }

    public class VectorLine
    {
        /// <summary>Every line made, for the host to show.</summary>
        public static readonly List<VectorLine> All = new List<VectorLine>();

        public string name { get; }
        public List<Vector3> points3 { get; }
        public LineType lineType { get; }
        public Color color { get; set; } = Color.white;
        public float lineWidth { get; set; }
        public List<Color32> Colors { get; private set; } = new List<Color32>();

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins = Joins.None)
        {
            this.name = name; points3 = points; lineWidth = width; this.lineType = lineType;
            All.Add(this);
        }

        public static VectorLine SetLine3D(Color color, params Vector3[] points) =>
            new VectorLine("Line", points.ToList(), 1, LineType.Continuous) { color = color };

        public void SetColor(Color color) { this.color = color; Colors.Clear(); }
        public void SetColors(List<Color32> colors) => Colors = colors.ToList();
        public void SetWidths(List<float> widths) { }
        public void Draw3D() { }
    }
}
