using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects the lines asked for during a frame and draws them with GL after the camera renders,
/// in world space. The list is emptied once drawn, so a line must be asked for again every frame
/// to stay on screen.
/// </summary>
public class RenderEngine : MonoBehaviour
{
    struct ColoredLine
    {
        public Vector3 a;
        public Vector3 b;
        public Color color;
    }
    List<ColoredLine> lines = new List<ColoredLine>();

    /// <summary>
    /// Shared by all instances and created once, as in AxisXYZ.
    /// </summary>
    static Material lineMaterial;

    /// <summary>
    /// Queues a line from a to b (world coordinates) in colour c for this frame.
    /// </summary>
    public void DrawLine(Vector3 a, Vector3 b, Color c)
    {
        ColoredLine line = new ColoredLine();
        line.a = a;
        line.b = b;
        line.color = c;
        lines.Add(line);
    }

    /// <summary>
    /// Draws every queued line in one GL.LINES batch, then clears the queue for the next frame.
    /// No MultMatrix: the points are already in world space.
    /// </summary>
    public void OnRenderObject()
    {
        if (lines.Count == 0) return;
        if (!lineMaterial)
        {
            lineMaterial = new Material(Shader.Find("Sprites/Default"));
        }
        lineMaterial.SetPass(0);

        GL.PushMatrix();
        GL.Begin(GL.LINES);
        foreach (ColoredLine line in lines)
        {
            GL.Color(line.color);
            GL.Vertex(line.a);
            GL.Vertex(line.b);
        }
        GL.End();
        GL.PopMatrix();

        lines.Clear();
    }
}
