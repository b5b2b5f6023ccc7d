/*
 * Builds a mesh of one tracked user's body, or of all bodies, from the Kinect body-index image and
 * the depth-to-space coordinates. Update is skipped while the static isStop flag is set or the
 * manager isn't initialized. Otherwise it picks the material texture once, moves the GameObject to
 * the chosen player's joint 0 and calls UpdateMesh. UpdateMesh rebuilds only when the space
 * coordinates carry a new timestamp. EstimateUserVertices first marks grid cells whose four
 * corners are body pixels lying close together in space and numbers the kept vertices. A second
 * pass then emits those vertices in the same row-major order, with two triangles per marked cell.
 * The userBodyIndex set in Update decides which body-index values IsUserSampleValid accepts.
 */
using UnityEngine;

public class KinectUserMeshViewer : MonoBehaviour
{
    [Tooltip("Index of the player, tracked by this component. -1 means all players, 0 - the 1st player only, 1 - the 2nd player only, etc.")]
    public int playerIndex = -1;

    [Tooltip("Whether the z-movement should be inverted or not.")]
    public bool invertedZMovement = false;

    [Tooltip("Whether the mesh is facing the player or not.")]
    public bool mirroredMovement = true;

    [Tooltip("Smooth factor used for user movements.")]
    public float smoothFactor = 5f;

    [Tooltip("Kinect position in the world, used as origin for user movements.")]
    [HideInInspector]
    public Vector3 originPosition = Vector3.zero;

    [Tooltip("Camera used to overlay the mesh over the color background.")]
    public Camera foregroundCamera;

    [Tooltip("Whether to update the mesh collider as well, when the user mesh changes.")]
    public bool updateMeshCollider = false;

    [Tooltip("Number of pixels per direction in a sample.")]
    private const int sampleSize = 1;

    // user mesh & points
    private Mesh mesh;
    private Vector3[] vertices;
    private Vector2[] uvs;
    private int[] triangles;


    /// <summary>
    /// Refreshed every Update from the manager; it is applied only when no foregroundCamera is set.
    /// </summary>
    private Matrix4x4 kinectToWorld = Matrix4x4.identity;
    // The singleton instance of KinectManager
    private KinectManager manager;
    private KinectInterop.SensorData sensorData;
    /// <summary>
    /// Timestamp of the last processed space-coordinate frame; UpdateMesh skips frames with the
    /// same stamp, so each sensor frame is meshed once.
    /// </summary>
    private long lastSpaceCoordsTime = 0;

    private int depthWidth;
    private int depthHeight;
    private int sampledWidth;
    private int sampledHeight;

    private long userId = 0;
    /// <summary>
    /// 255 makes IsUserSampleValid accept any body pixel; any other value accepts only pixels with
    /// that body index.
    /// </summary>
    private byte userBodyIndex = 255;
    /// <summary>
    /// Subtracted from every vertex, so the mesh sits around the transform that Update moves to the
    /// user.
    /// </summary>
    private Vector3 userMeshPos = Vector3.zero;

    // grid vertex data
    private byte[] vertexType;  // 0=none, 1=vertex, 3=top-left vertex of a square
    /// <summary>
    /// For each marked grid pixel, its position in the compacted vertices array; entries for
    /// unmarked pixels are set to 0 and not read.
    /// </summary>
    private int[] vertexIndex;

    /// <summary>
    /// Used only when foregroundCamera is set, to rebuild positions from raw depth.
    /// </summary>
    private Ray[] camRays;

    public static bool isStop = false;

    void Start()
    {
        manager = KinectManager.Instance;

        if (manager != null)
        {
            sensorData = manager.GetSensorData();

            depthWidth = manager.GetDepthImageWidth();
            depthHeight = manager.GetDepthImageHeight();
            sampledWidth = depthWidth;
            sampledHeight = depthHeight;

            // UpdateMesh and IsUserSampleValid read this array, so it is allocated here if the
            // sensor data doesn't have it yet.
            if (sensorData.depth2SpaceCoords == null)
            {
                sensorData.depth2SpaceCoords = new Vector3[depthWidth * depthHeight];
            }

            // One entry per depth pixel, because the sampled size equals the depth size.
            vertexType = new byte[sampledWidth * sampledHeight];
            vertexIndex = new int[sampledWidth * sampledHeight];

            CreateMesh(sampledWidth, sampledHeight);
        }

        isStop = false;
        DepthMapCamManager.SetCameraToKinectCamera();
        camRays = DepthMapCamManager.CreateCamRaysForDepthMap();
    }

    // Create the initial mesh
    void CreateMesh(int width, int height)
    {
        mesh = new Mesh();
        mesh.name = "UserMesh";
        GetComponent<MeshFilter>().mesh = mesh;
    }

    void Update()
    {
        if (isStop)
        {
            return;
        }

        // Check the KinectManager instance
        if (manager == null || !manager.IsInitialized())
        {
            return;
        }

        // check the background
        Renderer renderer = GetComponent<Renderer>();

        // The texture is assigned only while the material has none. It is the color-to-depth
        // texture when background removal is running, otherwise the users label texture.
        if (renderer && renderer.material && renderer.material.mainTexture == null)
        {
            BackgroundRemovalManager bgManager = BackgroundRemovalManager.Instance;
            renderer.material.mainTexture = (bgManager && bgManager.IsBackgroundRemovalInitialized()) ? sensorData.color2DepthTexture : manager.GetUsersLblTex();
        }

        kinectToWorld = manager.GetKinectToWorldMatrix();

        // get the user's position from Kinect, if needed
        if (playerIndex >= 0)
        {
            // get the body tracking ID and position
            long prevUserID = userId;
            userId = manager.GetUserIdByIndex(playerIndex);

            // get id of the body to initialize the foreground/background converter
            userBodyIndex = (byte)manager.GetBodyIndexByUserId(userId);
            // A lookup result of 255 is replaced by 222. This keeps IsUserSampleValid in its
            // single-body branch instead of the any-body branch that 255 selects.
            if (userBodyIndex == 255)
            {
                userBodyIndex = 222;
            }

            if (foregroundCamera)
            {
                Rect cameraRect = foregroundCamera.pixelRect;
                PortraitBackground portraitBack = PortraitBackground.Instance;
                if (portraitBack && portraitBack.enabled)
                {
                    cameraRect = portraitBack.GetBackgroundRect();
                }

                // With a foreground camera, the position is an overlay position for that camera's
                // rect (or the portrait background rect), so the Kinect-to-world transform is
                // skipped below.
                userMeshPos = manager.GetJointPosColorOverlay(userId, 0, foregroundCamera, cameraRect);
            }
            else
            {
                userMeshPos = manager.GetJointKinectPosition(userId, 0);
            }

            if (!mirroredMovement)
            {
                // Without mirroring, the body is pinned at x = 0, while UpdateMesh negates each
                // vertex x instead.
                userMeshPos.x = 0f;
            }

            // transform the user position from kinect to world
            if (foregroundCamera == null)
            {
                userMeshPos = kinectToWorld.MultiplyPoint3x4(userMeshPos);
            }

            // finally update the position
            Vector3 posPointMan = userMeshPos + originPosition;
            if (invertedZMovement)
            {
                posPointMan.z = -posPointMan.z;
            }

            // apply the new position
            transform.position = prevUserID != 0 && smoothFactor != 0f ?
                Vector3.Lerp(transform.position, posPointMan, smoothFactor * Time.deltaTime) : posPointMan;
        }
        else
        {
            // In all-players mode the transform isn't moved, and body index 255 makes every body
            // pixel count.
            userId = 0;
            userBodyIndex = 255;
            userMeshPos = Vector3.zero;
        }

        // update the local mesh as needed
        UpdateMesh();
    }

    // update the point mesh, using the space coordinates
    private void UpdateMesh()
    {
        if (manager == null)
        {
            return;
        }

        // Rebuilds only when all three sensor arrays exist and the space coordinates have a new
        // timestamp; otherwise the previous mesh stays.
        if (sensorData.depthImage != null && sensorData.bodyIndexImage != null &&
            sensorData.depth2SpaceCoords != null && lastSpaceCoordsTime != sensorData.lastDepth2SpaceCoordsTime)
        {
            // calculate the resulting vertex and triangle count
            int sampledX = 0, sampledY = 0;
            int vertCount = 0, triCount = 0;
            // Must run before the arrays are sized and the loop below runs, because it fills
            // vertexType and vertexIndex and returns the exact counts.
            EstimateUserVertices(out vertCount, out triCount);

            // prepare the mesh data
            vertices = new Vector3[vertCount];
            uvs = new Vector2[vertCount];
            // Six indices per marked cell, two triangles each.
            triangles = new int[6 * triCount];

            BackgroundRemovalManager bgManager = BackgroundRemovalManager.Instance;
            bool isForeground = bgManager && bgManager.IsBackgroundRemovalInitialized();

            int index = 0;
            int currVertex = 0;
            int currTriangle = 0;
            int depthIndex = 0;

            for (int depthY = 0; depthY < depthHeight; depthY++)
            {
                int lineIndex = depthIndex;

                for (int depthX = 0; depthX < depthWidth; depthX++)
                {
                    Vector3 spacePos = sensorData.depth2SpaceCoords[depthIndex];

                    // Every marked pixel already passed IsUserSampleValid's finiteness test, so
                    // this pass emits the same vertices in the same row-major order that
                    // EstimateUserVertices numbered. This keeps currVertex equal to
                    // vertexIndex[index].
                    if (vertexType[index] != 0 && !float.IsInfinity(spacePos.x) && !float.IsInfinity(spacePos.y) && !float.IsInfinity(spacePos.z))
                    {
                        if (foregroundCamera)
                        {
                            Rect cameraRect = foregroundCamera.pixelRect;
                            PortraitBackground portraitBack = PortraitBackground.Instance;
                            if (portraitBack && portraitBack.enabled)
                            {
                                cameraRect = portraitBack.GetBackgroundRect();
                            }

                            ushort depth = sensorData.depthImage[depthIndex];
                            // Replaces the sensor's space point with a point along this pixel's
                            // camera ray, converting millimetres to metres.
                            spacePos = DepthMapCamManager.RayToVector3(camRays[depthIndex], depth / 1000f);
                        }

                        // mirror the X coordinate, if needed
                        if (!mirroredMovement)
                        {
                            spacePos.x = -spacePos.x;
                        }

                        // transform the space point from kinect to world
                        if (foregroundCamera == null)
                        {
                            spacePos = kinectToWorld.MultiplyPoint3x4(spacePos);
                        }

                        // texture coordinates
                        sampledX = isForeground && sensorData.colorImageScale.x < 0 ? (depthWidth - depthX - 1) : depthX;
                        sampledY = isForeground && sensorData.colorImageScale.y > 0 ? (depthHeight - depthY - 1) : depthY;

                        Vector3 vVertex = spacePos - userMeshPos;
                        vertices[currVertex] = vVertex;
                        uvs[currVertex] = new Vector2((float)sampledX / depthWidth, (float)sampledY / depthHeight);
                        currVertex++;

                        // Type 3 marks a cell's top-left corner. The other three corners at +1,
                        // +sampledWidth and +sampledWidth + 1 were marked together with it, so
                        // their vertexIndex entries are valid.
                        if (vertexType[index] == 3)  // original 2-triangle square
                        {
                            if (mirroredMovement)
                            {
                                // The two branches use different windings and split the cell along
                                // opposite diagonals; the branch follows the same flag that
                                // negates vertex x above.
                                triangles[currTriangle++] = vertexIndex[index + 1];
                                triangles[currTriangle++] = vertexIndex[index];
                                triangles[currTriangle++] = vertexIndex[index + sampledWidth + 1];
                                triangles[currTriangle++] = vertexIndex[index + sampledWidth + 1];
                                triangles[currTriangle++] = vertexIndex[index];
                                triangles[currTriangle++] = vertexIndex[index + sampledWidth];
                            }
                            else
                            {
                                triangles[currTriangle++] = vertexIndex[index];
                                triangles[currTriangle++] = vertexIndex[index + 1];
                                triangles[currTriangle++] = vertexIndex[index + sampledWidth];
                                triangles[currTriangle++] = vertexIndex[index + sampledWidth];
                                triangles[currTriangle++] = vertexIndex[index + 1];
                                triangles[currTriangle++] = vertexIndex[index + sampledWidth + 1];
                            }

                        }

                    }

                    index++;
                    depthIndex++;
                }

                depthIndex = lineIndex + depthWidth;
            }

            lastSpaceCoordsTime = sensorData.lastDepth2SpaceCoordsTime;

            // update the mesh
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            if (updateMeshCollider)
            {
                MeshCollider meshCollider = GetComponent<MeshCollider>();
                if (meshCollider)
                {
                    // Using a zero-ed mesh as intermediate to refresh the collider.
                    meshCollider.sharedMesh = null;
                    meshCollider.sharedMesh = mesh;
                }
            }
        }
    }

    // estimates user's vertices and triangles
    private void EstimateUserVertices(out int count1, out int count3)
    {
        // set vertex type for all depth cells to None
        System.Array.Clear(vertexType, 0, vertexType.Length);

        // set vertex type for body cells to Original, where all 4 square vertices are body pixels
        Vector3[] vSpacePos = new Vector3[4];
        int indexSampled = 0;

        // Loops stop one short of the last row and column, since each cell needs its right and
        // lower neighbours.
        for (int sampledY = 0; sampledY < sampledHeight - 1; sampledY++)
        {
            int originalIndex = indexSampled;

            for (int sampledX = 0; sampledX < sampledWidth - 1; sampledX++)
            {
                // 0<->1
                // |  /|
                // | / |
                // |/  |
                // 2<->3

                if (IsUserSampleValid(sampledX, sampledY, ref vSpacePos[0]) &&
                    IsUserSampleValid(sampledX + 1, sampledY, ref vSpacePos[1]) &&
                    IsUserSampleValid(sampledX, sampledY + 1, ref vSpacePos[2]) &&
                    IsUserSampleValid(sampledX + 1, sampledY + 1, ref vSpacePos[3]) &&
                    IsSpacePointsClose(vSpacePos, 0.01f))
                {
                    // Every cell that sets a pixel to 1 comes before that pixel's own cell in
                    // row-major order, so a pixel marked 3 is never lowered back to 1.
                    vertexType[originalIndex] = 3;
                    vertexType[originalIndex + 1] = 1;
                    vertexType[originalIndex + sampledWidth] = 1;
                    vertexType[originalIndex + sampledWidth + 1] = 1;
                }

                originalIndex++;
            }

            indexSampled += sampledWidth;
        }

        // calculate vertex indices and counts
        count1 = 0;
        count3 = 0;

        // Numbers marked pixels consecutively; for example, types [0, 3, 1, 0, 1] give indices [0,
        // 0, 1, 0, 2], count1 = 3 and count3 = 1.
        for (int i = 0; i < vertexType.Length; i++)
        {
            if (vertexType[i] != 0)
            {
                vertexIndex[i] = count1;
                count1++;
            }
            else
            {
                vertexIndex[i] = 0;
            }

            if (vertexType[i] == 3)
            {
                count3++;
            }
        }
    }

    // whether all pixel space poitions are close enough
    private bool IsSpacePointsClose(Vector3[] vSpacePos, float fMinDistSquared)
    {
        // Compares every pair once and returns false at the first squared distance above the
        // threshold; with 0.01 the four corners must lie within 0.1 units of each other.
        int n = vSpacePos.Length;

        for (int i = 0; i < n; i++)
        {
            for (int j = i + 1; j < n; j++)
            {
                if ((vSpacePos[j] - vSpacePos[i]).sqrMagnitude > fMinDistSquared)
                {
                    return false;
                }
            }
        }

        return true;
    }

    // whether the given depth position is a valid part of the user's body mask
    private bool IsUserSampleValid(int x, int y, ref Vector3 vSpacePos)
    {
        // The grid is indexed with depthWidth because the grid and depth frame have the same size.
        int index = (y * depthWidth) + x;  // sampled width = original width

        int depthIndex = index;
        vSpacePos = sensorData.depth2SpaceCoords[depthIndex];

        if (userBodyIndex != 255)
        {
            if (sensorData.bodyIndexImage[depthIndex] == userBodyIndex && !float.IsInfinity(vSpacePos.x) && !float.IsInfinity(vSpacePos.y) && !float.IsInfinity(vSpacePos.z))
            {
                return true;
            }
        }
        else
        {
            if (sensorData.bodyIndexImage[depthIndex] != 255 && !float.IsInfinity(vSpacePos.x) && !float.IsInfinity(vSpacePos.y) && !float.IsInfinity(vSpacePos.z))
            {
                return true;
            }
        }

        return false;
    }

}
