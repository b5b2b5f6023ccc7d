/*
 * Each test rebuilds the scene and runs a frame so the scripts start. It then drives the scene
 * with mouse, scroll, key, slider, dropdown, toggle and click commands and checks transforms,
 * active flags or fields. The orbit tests cover drag, pan, zoom and the camera angles set by the
 * chosen axis. The others check the background planes' placement, which panels the layout buttons
 * show, the axis gizmo's private flag, the light settling at the slider angle, and starting and
 * stopping the spin.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Camera, background, layout, gizmo, light and spin.</summary>
public class ViewTests
{
    /// <summary>
    /// The object name followed by the component name, the form the call command takes before the
    /// method name.
    /// </summary>
    const string Camera = "Main Camera ModelViewer";

    static void AssertRotation(Quaternion expected, Transform t)
    {
        // Quaternion.Angle measures the turn between the two rotations, so the same rotation
        // written with different Euler angles, such as -180 and 180, still passes within 0.01
        // degrees.
        Assert.True(Quaternion.Angle(expected, t.rotation) < 0.01f, expected.eulerAngles + " != " + t.eulerAngles);
    }

    [Fact]
    public void OrbitCamera_RightDragTurnsMiddleDragMovesWheelZooms()
    {
        TestScene.Build();
        TestScene.Run("frames 1");
        var viewer = TestScene.Get<ModelViewer>("Main Camera");
        var cam = viewer.transform;

        var before = cam.rotation;
        // Button 1 is dragged 10 along x, and the camera only has to turn by more than 1 degree.
        TestScene.Run("mouse 1 10 0");
        Assert.True(Quaternion.Angle(before, cam.rotation) > 1);

        // Released, the damped turn goes on until the camera aims at the orbit centre.
        TestScene.Run("frames 200");
        // Two hundred frames let the damping settle, after which forward must point at center
        // within 0.001.
        TestScene.Near((viewer.center - cam.position).normalized, cam.rotation * Vector3.forward, 1e-3f);
        var rested = cam.position;
        TestScene.Run("mouse 2 1 0");
        Assert.NotEqual(rested, cam.position);
        // The pan moves the centre with it, so it lasts.
        TestScene.Run("frames 200");
        // Once the pan settles, the camera sits one unit along its own right axis from where it
        // rested.
        TestScene.Near(rested + cam.rotation * Vector3.right, cam.position, 1e-2f);

        TestScene.Run("scroll 1");
        // These are exact float comparisons, so each scroll must land the distance on that precise
        // value.
        Assert.Equal(3f, viewer.Distance);
        TestScene.Run("scroll -10");
        Assert.Equal(10f, viewer.Distance);
    }

    [Fact]
    public void OrbitCamera_TheChosenAxisSetsTheOtherAngles()
    {
        TestScene.Build();
        TestScene.Run("frames 1");
        var cam = TestScene.Find("Main Camera").transform;
        // The table is indexed by the dropdown value. Axis 4 with slider 30 expects Euler(0, 30,
        // 0), and axes n and n + 3 differ only in roll: 90 against -90, or 180 against 0.
        var expected = new[]
        {
            Quaternion.Euler(30, -180, 90), Quaternion.Euler(0, 30, 180), Quaternion.Euler(30, 90, 90),
            Quaternion.Euler(30, -180, -90), Quaternion.Euler(0, 30, 0), Quaternion.Euler(30, 90, -90),
        };
        for (int axis = 5; axis >= 0; axis--)
        {
            // Sliding to 0 before 30 makes 30 a new value on every pass, since the previous pass
            // left the slider at 30. InitCamera is then called to apply the choice.
            TestScene.Run("choose Canvas/Function_Command/Dropdown_Control " + axis,
                "slide Canvas/Function_Command/Slider_Control 0", "slide Canvas/Function_Command/Slider_Control 30",
                "call " + Camera + " InitCamera");
            AssertRotation(expected[axis], cam);
        }
    }

    [Fact]
    public void BackgroundPlanes_ShowOneOrBothAtTheChosenAxis()
    {
        TestScene.Build();
        TestScene.Run("frames 1");
        var top = TestScene.Find("planeTop");
        var down = TestScene.Find("planeDown");

        // With 3 and 0, only the top plane shows, at x = 3 and 1000 along z, rolled 90 degrees.
        TestScene.Run("call " + Camera + " VisualizeBackground 3 0");
        Assert.True(top.activeSelf);
        Assert.False(down.activeSelf);
        Assert.Equal(new Vector3(3, 0, 1000), top.transform.position);
        AssertRotation(Quaternion.Euler(0, 0, 90), top.transform);

        // With 4 as the second argument, the top plane is hidden and the down plane sits at y =
        // -3.
        TestScene.Run("call " + Camera + " VisualizeBackground 3 4");
        Assert.False(top.activeSelf);
        Assert.Equal(new Vector3(0, -3, 1000), down.transform.position);

        // With 8, both planes show, two units on either side of the origin along z.
        TestScene.Run("call " + Camera + " VisualizeBackground 2 8");
        Assert.True(top.activeSelf && down.activeSelf);
        Assert.Equal(new Vector3(0, 0, 2), top.transform.position);
        Assert.Equal(new Vector3(0, 0, -2), down.transform.position);

        // Here the top plane is at (0, 0, 2) even though the first argument is 5.
        TestScene.Run("call " + Camera + " VisualizeBackground 5 9");
        Assert.Equal(new Vector3(0, 0, 2), top.transform.position);

        TestScene.Run("call " + Camera + " DisableBackground");
        Assert.False(top.activeSelf || down.activeSelf);
    }

    [Fact]
    public void Layout_EmailButtonTogglesItsPanelAndLiteButtonsCycle()
    {
        TestScene.Build();
        TestScene.Run("frames 1");
        var panels = new[] { "Function_Data", "Function_Render", "PlayGroup", "Function_Contact", "Function_ObjectMatcher",
            "Function_SkeletonEditor", "Function_Meshlab", "Function_Record", "Function_Command" };
        var canvas = TestScene.Find("Canvas").transform;
        // Lists the panels that are active right now, in the panels array's order, so comparing
        // with panels checks both membership and order.
        System.Func<string[]> shown = () => panels.Where(p => canvas.Find(p).gameObject.activeSelf).ToArray();
        var email = canvas.Find("Function_Email").gameObject;

        TestScene.Run("click Canvas/Button_Email");
        Assert.True(email.activeSelf);

        TestScene.Run("click Canvas/Button_Lite");
        Assert.Equal(new[] { "PlayGroup" }, shown());
        Assert.False(email.activeSelf);
        // After its first click the Lite button is inactive, and the host prints "inactive"
        // instead of clicking it.
        Assert.Contains("inactive", TestScene.Run("click Canvas/Button_Lite"));

        TestScene.Run("click Canvas/Button_Lite2");
        Assert.Empty(shown());

        TestScene.Run("click Canvas/Button_LiteStop");
        // LiteStop brings back all nine panels and the Lite button, while the email panel stays
        // hidden.
        Assert.Equal(panels, shown());
        Assert.False(email.activeSelf);
        Assert.True(canvas.Find("Button_Lite").gameObject.activeSelf);

        TestScene.Run("click Canvas/Button_Email");
        Assert.True(email.activeSelf);
        TestScene.Run("click Canvas/Button_Email");
        Assert.False(email.activeSelf);
    }

    [Fact]
    public void AxisGizmo_FollowsItsToggle()
    {
        TestScene.Build();
        TestScene.Run("frames 1");
        var axis = TestScene.Get<AxisXYZ>("Main Camera");
        // is_axis is non-public, so it is read by reflection; it starts false and is checked again
        // one frame after the toggle.
        var isAxis = typeof(AxisXYZ).GetField("is_axis", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.False((bool)isAxis.GetValue(axis));
        TestScene.Run("toggle Canvas/Function_Render/Toggle_Axis on", "frames 1");
        Assert.True((bool)isAxis.GetValue(axis));
    }

    [Fact]
    public void Light_TurnsTowardsTheSliderAngle()
    {
        TestScene.Build();
        // A hundred frames give the gradual turn time to come within AssertRotation's 0.01
        // degrees, both here and after the slider moves.
        TestScene.Run("frames 100");
        var light = TestScene.Find("Light").transform;
        AssertRotation(Quaternion.Euler(0, 0, 45), light);
        TestScene.Run("slide Canvas/Function_Render/Slider_Light 90", "frames 100");
        AssertRotation(Quaternion.Euler(0, 0, 90), light);
    }

    [Fact]
    public void Spin_TheFirstEnterStartsItAndTheNextStopsIt()
    {
        TestScene.Build();
        TestScene.Run("frames 1");
        var player = TestScene.Find("Player").transform;
        TestScene.Run("key Return", "frames 4");
        // Axis_Z turns -0.6 degrees a frame about z.
        AssertRotation(Quaternion.Euler(0, 0, -3), player);
        TestScene.Run("key Return", "frames 3");
        // The second Return stops the spin: three more frames leave the rotation at -3.
        AssertRotation(Quaternion.Euler(0, 0, -3), player);
    }
}
