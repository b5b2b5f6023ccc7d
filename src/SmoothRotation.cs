/*
 * Spins this object's transform under keyboard control. Each frame, Update lets CheckKeepRotate
 * toggle rotation on and off with the Return key. While rotation is on, KeepRotation turns the
 * object about a local axis chosen by rotateDirection at angle degrees per second. CheckAutoRotate
 * and AutoRotation form a second mode that steps through eight directions in turn, swinging angle
 * degrees each way, and resets the pose to zero when stopped.
 */
using UnityEngine;
public class SmoothRotation : MonoBehaviour
{
    /// <summary>
    /// The Left and Right values turn about the x axis and the Up and Down values about y; in
    /// KeepRotation, Axis_Z turns about z. LeftL, RightL, UpU and DownU turn in the positive sense,
    /// and the rest turn negatively.
    /// </summary>
    public enum RotateDirection
    {
        LeftL,
        LeftR,
        RightR,
        RightL,
        UpU,
        UpD,
        DownD,
        DownU,
        Axis_Z,
    }
    /// <summary>
    /// Degrees per second: each Update turns by angle times deltaTime. At the default 30 and a 0.02
    /// deltaTime that is 0.6 degrees per frame.
    /// </summary>
    [Range(0, 360)]
    public float angle = 30;
    public RotateDirection rotateDirection = RotateDirection.Axis_Z;
    /// <summary>
    /// Counts the degrees turned so far in the current AutoRotation step; it is reset to 0 when
    /// rotation starts and when a step ends.
    /// </summary>
    private float tempAngle = 0;
    /// <summary>
    /// Set and cleared together with isRotating; Update rotates the object only while this is true.
    /// </summary>
    private bool autoFlag = false;
    //旋转标志位
    private bool isRotating = false;
    void Start()
    {
    }

  
    void CheckAutoRotate()
    {
        // GetKeyDown is true only in the frame the key goes down, so one press toggles once; both
        // branches read the same value within that frame.
        if (Input.GetKeyDown(KeyCode.Return)&&!isRotating)
        {
            isRotating = true;
            autoFlag = true;
            tempAngle = 0;
        }
        else if (Input.GetKeyDown(KeyCode.Return) && isRotating)
        {
            isRotating = false;
            autoFlag = false;
            // Stopping snaps back to zero local rotation and restarts the sweep at LeftL, so the
            // next run begins from a known pose.
            transform.localEulerAngles = new Vector3(0, 0, 0);
            rotateDirection = RotateDirection.LeftL;
        }
    }
    void AutoRotation()
    {
        Vector3 Axis = rotateDirection == RotateDirection.LeftL || rotateDirection == RotateDirection.LeftR || rotateDirection==RotateDirection.RightL || rotateDirection == RotateDirection.RightR ? Vector3.right : Vector3.up;
        float flag = rotateDirection == RotateDirection.LeftL || rotateDirection == RotateDirection.RightL || rotateDirection == RotateDirection.UpU || rotateDirection == RotateDirection.DownU ? 1 : -1;
        transform.Rotate(Axis * angle * Time.deltaTime * flag);
        tempAngle += angle * Time.deltaTime;
        // A step ends once the accumulated turn reaches angle, about one second at the default 30.
        // With 30, LeftL turns +30 about x and LeftR turns -30 back; RightR and RightL do the same
        // in the opposite order, so each pair ends where it started.
        if (tempAngle >= angle)
        {
            switch (rotateDirection)
            {
                case RotateDirection.LeftL:
                    rotateDirection = RotateDirection.LeftR;
                    break;
                case RotateDirection.LeftR:
                    rotateDirection = RotateDirection.RightR;
                    break;
                case RotateDirection.RightR:
                    rotateDirection = RotateDirection.RightL;
                    break;
                case RotateDirection.RightL:
                    rotateDirection = RotateDirection.UpU;
                    break;
                case RotateDirection.UpU:
                    rotateDirection = RotateDirection.UpD;
                    break;
                case RotateDirection.UpD:
                    rotateDirection = RotateDirection.DownD;
                    break;
                case RotateDirection.DownD:
                    rotateDirection = RotateDirection.DownU;
                    break;
                case RotateDirection.DownU:
                    rotateDirection = RotateDirection.LeftL;
                    break;
                // Axis_Z has no successor, so AutoRotation keeps turning about y in the negative
                // sense for it.
                default:
                    break;
            }
            tempAngle = 0;
        }
    }
    void CheckKeepRotate()
    {
        if (Input.GetKeyDown(KeyCode.Return) && !isRotating)
        {
            isRotating = true;
            autoFlag = true;
            tempAngle = 0;
        }
        else if (Input.GetKeyDown(KeyCode.Return) && isRotating)
        {
            isRotating = false;
            autoFlag = false;
        }
    }
    void KeepRotation()
    {
        Vector3 Axis = rotateDirection == RotateDirection.LeftL || rotateDirection == RotateDirection.LeftR || rotateDirection == RotateDirection.RightL || rotateDirection == RotateDirection.RightR ? Vector3.right : Vector3.up;
        float flag = rotateDirection == RotateDirection.LeftL || rotateDirection == RotateDirection.RightL || rotateDirection == RotateDirection.UpU || rotateDirection == RotateDirection.DownU ? 1 : -1;
        // For Axis_Z the sign flag above is -1, so the default direction turns in the negative
        // sense about local z.
        if (rotateDirection == RotateDirection.Axis_Z)
        {
            Axis = Vector3.forward;
        }
        // transform.Rotate works in local space by default, so the axis follows the object's own
        // orientation.
        transform.Rotate(Axis * angle * Time.deltaTime * flag);
        tempAngle += angle * Time.deltaTime;
        if (tempAngle >= 400)
        {
            tempAngle = 0;
        }
    }
    // Update is called once per frame
    void Update()
    {
        // This toggle has no pose reset, so stopping leaves the object at whatever angle it
        // reached.
        CheckKeepRotate();
        if (autoFlag)
        {
            KeepRotation();
        }
    }
}
