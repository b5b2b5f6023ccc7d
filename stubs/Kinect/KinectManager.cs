// A plain stand-in for the Kinect v2 sensor and the asset classes over it (KinectManager,
// KinectInterop.SensorData), answering from a frame the host loads with KinectManager.LoadFrame.
// Written from what the four Kinect viewers in src/ call; nothing else is here.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class KinectInterop
{
    /// <summary>The sensor's latest frame, as the viewers read it. Filled by KinectManager.LoadFrame.</summary>
    public class SensorData
    {
        /// <summary>Depth in mm, 512x424, row-major, row 0 at the top; 0 = no depth.</summary>
        public ushort[] depthImage;
        /// <summary>Body index per depth pixel, 255 = no user.</summary>
        public byte[] bodyIndexImage;
        /// <summary>Camera-space point (m) per depth pixel; all components -Infinity where there is no depth.</summary>
        public Vector3[] depth2SpaceCoords;
        /// <summary>Changes on every loaded frame.</summary>
        public long lastDepth2SpaceCoordsTime;
        public Vector3 colorImageScale = Vector3.one;
        /// <summary>Colour aligned to depth with the background removed; here the user mask (no colour camera).</summary>
        public Texture color2DepthTexture;
    }
}

public class KinectManager : MonoBehaviour
{
    public const int DepthWidth = 512;
    public const int DepthHeight = 424;
    public const int ColorWidth = 1920;
    public const int ColorHeight = 1080;
    public const int JointCount = 25;

    // Pinhole model of the depth camera.
    public const float Fx = 365.0f;
    public const float Fy = 365.0f;
    public const float Cx = 256.0f;
    public const float Cy = 212.0f;

    /// <summary>The id of the one user a frame can hold.</summary>
    public const long UserId = 1;

    public static KinectManager Instance;

    private readonly KinectInterop.SensorData sensorData = new KinectInterop.SensorData();
    private bool frameLoaded;
    private Vector2[] jointPixels;     // null when no joints file was loaded
    private byte userBodyIndex = 255;  // body index of the user in the mask, 255 = none in the mask
    private bool userPresent;
    private Texture2D usersClrTex;
    private Texture2D usersLblTex;
    private Vector2[] depthToColor;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Loads a frame for the host. depthPath: raw little-endian ushort 512x424 in mm (row-major,
    /// y down). bodyIndexPath (optional): raw bytes 512x424, 255 = no user, else the user's body
    /// index. jointsPath (optional): 25 lines "x y" in depth pixels, one user. Returns false (and
    /// keeps the previous frame) when a file is missing or has the wrong size.
    /// </summary>
    public bool LoadFrame(string depthPath, string bodyIndexPath = null, string jointsPath = null)
    {
        const int n = DepthWidth * DepthHeight;
        ushort[] depth;
        byte[] bodyIndex;
        Vector2[] joints = null;
        try
        {
            byte[] raw = File.ReadAllBytes(depthPath);
            if (raw.Length != 2 * n)
            {
                Debug.LogError("KinectManager.LoadFrame: " + depthPath + " has " + raw.Length + " bytes, not " + (2 * n));
                return false;
            }
            depth = new ushort[n];
            for (int i = 0; i < n; i++)
            {
                depth[i] = (ushort)(raw[2 * i] | (raw[2 * i + 1] << 8));
            }

            if (bodyIndexPath != null)
            {
                bodyIndex = File.ReadAllBytes(bodyIndexPath);
                if (bodyIndex.Length != n)
                {
                    Debug.LogError("KinectManager.LoadFrame: " + bodyIndexPath + " has " + bodyIndex.Length + " bytes, not " + n);
                    return false;
                }
            }
            else
            {
                bodyIndex = new byte[n];
                for (int i = 0; i < n; i++) bodyIndex[i] = 255;
            }

            if (jointsPath != null)
            {
                joints = ReadJoints(jointsPath);
                if (joints == null)
                {
                    return false;
                }
            }
        }
        catch (IOException e)
        {
            Debug.LogError("KinectManager.LoadFrame: " + e.Message);
            return false;
        }
        catch (UnauthorizedAccessException e)
        {
            Debug.LogError("KinectManager.LoadFrame: " + e.Message);
            return false;
        }

        byte foundIndex = 255;
        for (int i = 0; i < n; i++)
        {
            if (bodyIndex[i] != 255) { foundIndex = bodyIndex[i]; break; }
        }

        userBodyIndex = foundIndex;
        jointPixels = joints;
        userPresent = joints != null || foundIndex != 255;

        sensorData.depthImage = depth;
        sensorData.bodyIndexImage = bodyIndex;
        if (sensorData.depth2SpaceCoords == null || sensorData.depth2SpaceCoords.Length != n)
        {
            sensorData.depth2SpaceCoords = new Vector3[n];
        }
        Vector3 none = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
        for (int y = 0, i = 0; y < DepthHeight; y++)
        {
            for (int x = 0; x < DepthWidth; x++, i++)
            {
                sensorData.depth2SpaceCoords[i] = depth[i] == 0 ? none : PixelToSpace(x, y, depth[i] / 1000f);
            }
        }
        long now = DateTime.UtcNow.Ticks;
        sensorData.lastDepth2SpaceCoordsTime = now > sensorData.lastDepth2SpaceCoordsTime ? now : sensorData.lastDepth2SpaceCoordsTime + 1;
        sensorData.colorImageScale = GetColorImageScale();

        UpdateUsersLblTex();
        sensorData.color2DepthTexture = usersLblTex;

        frameLoaded = true;
        return true;
    }

    private static Vector2[] ReadJoints(string path)
    {
        var joints = new Vector2[JointCount];
        int count = 0;
        foreach (string line in File.ReadAllLines(path))
        {
            string[] parts = line.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                continue;
            }
            float x, y;
            if (parts.Length < 2 ||
                !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
                !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                Debug.LogError("KinectManager.LoadFrame: bad joint line in " + path + ": " + line);
                return null;
            }
            if (count == JointCount)
            {
                Debug.LogError("KinectManager.LoadFrame: more than " + JointCount + " joints in " + path);
                return null;
            }
            joints[count++] = new Vector2(x, y);
        }
        if (count != JointCount)
        {
            Debug.LogError("KinectManager.LoadFrame: " + count + " joints in " + path + ", not " + JointCount);
            return null;
        }
        return joints;
    }

    /// <summary>Depth pixel and depth in m to a camera-space point in m (x right, y up).</summary>
    private static Vector3 PixelToSpace(float px, float py, float z)
    {
        return new Vector3((px - Cx) * z / Fx, (Cy - py) * z / Fy, z);
    }

    /// <summary>The user mask: user pixels white, the rest clear; texture row r holds depth row r.</summary>
    private void UpdateUsersLblTex()
    {
        if (usersLblTex == null)
        {
            usersLblTex = new Texture2D(DepthWidth, DepthHeight);
        }
        byte[] bodyIndex = sensorData.bodyIndexImage;
        var pixels = new Color[bodyIndex.Length];
        for (int i = 0; i < bodyIndex.Length; i++)
        {
            pixels[i] = bodyIndex[i] != 255 ? Color.white : Color.clear;
        }
        usersLblTex.SetPixels(pixels);
        usersLblTex.Apply();
    }

    public bool IsInitialized() { return frameLoaded; }

    public int GetDepthImageWidth() { return DepthWidth; }
    public int GetDepthImageHeight() { return DepthHeight; }
    public int GetColorImageWidth() { return ColorWidth; }
    public int GetColorImageHeight() { return ColorHeight; }
    public Vector3 GetColorImageScale() { return Vector3.one; }

    public KinectInterop.SensorData GetSensorData() { return sensorData; }

    /// <summary>The loaded depth map in mm; null before a frame is loaded.</summary>
    public ushort[] GetRawDepthMap() { return sensorData.depthImage; }

    /// <summary>Colour pixel of each depth pixel: (x*1920/512, y*1080/424). False with no frame.</summary>
    public bool MapDepthFrameToColorCoords(ref Vector2[] coords)
    {
        if (!frameLoaded)
        {
            return false;
        }
        int n = DepthWidth * DepthHeight;
        if (depthToColor == null)
        {
            depthToColor = new Vector2[n];
            for (int y = 0, i = 0; y < DepthHeight; y++)
            {
                for (int x = 0; x < DepthWidth; x++, i++)
                {
                    depthToColor[i] = new Vector2((float)x * ColorWidth / DepthWidth, (float)y * ColorHeight / DepthHeight);
                }
            }
        }
        if (coords == null || coords.Length != n)
        {
            coords = new Vector2[n];
        }
        Array.Copy(depthToColor, coords, n);
        return true;
    }

    /// <summary>No colour camera: a small blank (white) placeholder, made once.</summary>
    public Texture2D GetUsersClrTex()
    {
        if (usersClrTex == null)
        {
            usersClrTex = new Texture2D(64, 36);
            var pixels = new Color[64 * 36];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
            usersClrTex.SetPixels(pixels);
            usersClrTex.Apply();
        }
        return usersClrTex;
    }

    /// <summary>The user mask of the loaded frame (512x424); null before a frame is loaded.</summary>
    public Texture2D GetUsersLblTex() { return usersLblTex; }

    public int GetUsersCount() { return frameLoaded && userPresent ? 1 : 0; }

    public bool IsUserDetected(int index) { return index == 0 && GetUsersCount() > 0; }

    public long GetUserIdByIndex(int index) { return IsUserDetected(index) ? UserId : 0; }

    /// <summary>The user's body index in the mask; 255 when the user is unknown or not in the mask.</summary>
    public int GetBodyIndexByUserId(long userId)
    {
        return userId == UserId && GetUsersCount() > 0 ? userBodyIndex : 255;
    }

    /// <summary>Joint in depth pixels, or null when this user has no such joint.</summary>
    private Vector2? JointPixel(long userId, int joint)
    {
        if (userId != UserId || GetUsersCount() == 0 || jointPixels == null || joint < 0 || joint >= JointCount)
        {
            return null;
        }
        return jointPixels[joint];
    }

    /// <summary>Depth in m at the (rounded, clamped) pixel; 0 where there is no depth.</summary>
    private float DepthAt(Vector2 p)
    {
        int x = Mathf.Clamp(Mathf.RoundToInt(p.x), 0, DepthWidth - 1);
        int y = Mathf.Clamp(Mathf.RoundToInt(p.y), 0, DepthHeight - 1);
        return sensorData.depthImage[y * DepthWidth + x] / 1000f;
    }

    /// <summary>The joint's pixel flipped as the depth camera's rays are: (rect.x + (511-px)/512*rect.width, rect.y + (423-py)/424*rect.height, depth m); zero when unknown.</summary>
    public Vector3 GetJointPosDepthOverlay(long userId, int joint, Camera camera, Rect imageRect)
    {
        Vector2? p = JointPixel(userId, joint);
        if (!p.HasValue)
        {
            return Vector3.zero;
        }
        Vector2 px = p.Value;
        return new Vector3(imageRect.x + (DepthWidth - 1 - px.x) / DepthWidth * imageRect.width,
                           imageRect.y + (DepthHeight - 1 - px.y) / DepthHeight * imageRect.height,
                           DepthAt(px));
    }

    /// <summary>The joint's colour pixel (scaled from depth) placed in the rect, z = depth m; zero when unknown.</summary>
    public Vector3 GetJointPosColorOverlay(long userId, int joint, Camera camera, Rect imageRect)
    {
        Vector2? p = JointPixel(userId, joint);
        if (!p.HasValue)
        {
            return Vector3.zero;
        }
        Vector2 px = p.Value;
        float cx = px.x * ColorWidth / DepthWidth;
        float cy = px.y * ColorHeight / DepthHeight;
        return new Vector3(imageRect.x + cx / ColorWidth * imageRect.width,
                           imageRect.y + cy / ColorHeight * imageRect.height,
                           DepthAt(px));
    }

    /// <summary>The joint's camera-space point (m) by the pinhole model; zero when unknown or without depth.</summary>
    public Vector3 GetJointKinectPosition(long userId, int joint)
    {
        Vector2? p = JointPixel(userId, joint);
        if (!p.HasValue)
        {
            return Vector3.zero;
        }
        float z = DepthAt(p.Value);
        return z > 0 ? PixelToSpace(p.Value.x, p.Value.y, z) : Vector3.zero;
    }

    public Matrix4x4 GetKinectToWorldMatrix() { return Matrix4x4.identity; }
}
