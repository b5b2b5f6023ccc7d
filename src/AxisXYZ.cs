/*
 * Draws this object's local X, Y and Z axes as red, green and blue lines of length 10 after each
 * camera render, but only while a UI toggle is on. The toggle's listener writes is_axis, and
 * OnRenderObject reads it each time it runs. The line material is created on the first draw and
 * then shared by every instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AxisXYZ : MonoBehaviour
{
    public Toggle Toggle_Axis;
    bool is_axis;
    void Start()
    {
        Toggle_Axis.onValueChanged.AddListener(Action_IsAxis);
        // The listener is attached first, so pushing the initial off state into the toggle also
        // reaches Action_IsAxis if the toggle starts on.
        Toggle_Axis.isOn = is_axis;
    }
    void Action_IsAxis(bool b) 
    {
        is_axis = b;
    }
    static Material lineMaterial;
    static void CreateLineMaterial()
    {
        if (!lineMaterial)
        {
            // Unity has a built-in shader that is useful for drawing
            // simple colored things.
            Shader shader = Shader.Find("Sprites/Default");
            lineMaterial = new Material(shader);
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            // Turn on alpha blending
            lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Turn backface culling off
            lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            // Turn off depth writes
            lineMaterial.SetInt("_ZWrite", 0);
        }
    }
    public void OnRenderObject()
    {
        if (!is_axis) return;
        CreateLineMaterial();
        lineMaterial.SetPass(0);

        GL.PushMatrix();
        // The vertices below are in local space, and this matrix makes the axes follow the
        // object's position, rotation and scale.
        GL.MultMatrix(transform.localToWorldMatrix);
        GL.Begin(GL.LINES);
        GL.Color(Color.red);
        GL.Vertex3(0, 0, 0);
        GL.Vertex3(10, 0, 0);
        GL.Color(Color.green);
        GL.Vertex3(0, 0, 0);
        GL.Vertex3(0, 10, 0);
        GL.Color(Color.blue);
        GL.Vertex3(0, 0, 0);
        GL.Vertex3(0, 0, 10);
        GL.End();
        GL.PopMatrix();
    }
}
