/*
 * Pressing J turns a 2D keypoint JSON file plus a depth map into a 22-joint skeleton written as
 * text. Depth pixels around each raw keypoint become camera-space points through per-pixel rays. A
 * histogram of their z values then picks one 0.4-wide depth band. All joints get a single depth
 * derived from keypoints 2 and 5, are remapped to the 22-joint layout, evened out between left and
 * right, clamped to limb-length ratios and written out. The fields vs, zSet, minZ and maxZ are
 * filled in that order, so getZFromMesh must run before findRangeOfZ, and findRangeOfZ before
 * getZFromRay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;
using SimpleJSON;

using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

public class refineJoints : MonoBehaviour
{

    Vector3[] joints;
    Vector3[] standardJoints;
    float a;
    float b;
    float c;
    float d;

    /// <summary>
    /// Holds one ray per depth pixel, stored column by column, so pixel (row y, column x) sits at x
    /// * rows + y.
    /// </summary>
    public Ray[] camRays;
    int jointCount = 22;

    List<Vector3> vs;
    List<Vector3> vs2;
    List<float> zSet;

    /// <summary>
    /// Until findRangeOfZ runs, minZ..maxZ (0 to 4) bounds raw depth-map values in getZFromMesh;
    /// afterwards it bounds camera-space z in getZFromRay.
    /// </summary>
    float maxZ = 4.0f;
    float minZ;
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.J))
        {
            Stopwatch All = new Stopwatch();

            All.Start();
            vs = new List<Vector3>();
            vs2 = new List<Vector3>();
            zSet = new List<float>();
            minZ = 0;
            maxZ = 4.0f;
            joints = new Vector3[18];
            standardJoints = new Vector3[jointCount];
            print(filePath.depthPath);
            joints = loadRawJoints(filePath.rawJointsPath);
            float[,] depthMap = ViDepthMapViewer.LoadViDepth(filePath.depthPath);
            depthMap = ViDepthMapViewer.FlipDepthMap(depthMap);
            DepthMapCamManager.SetCameraToViCamera();
            camRays = DepthMapCamManager.CreateCamRaysForDepthMap();
            UnityEngine.Debug.Log("all " + All.ElapsedMilliseconds / 1000d + "s");

            // Each call also appends its accepted samples to vs and zSet, which findRangeOfZ and
            // getZFromRay read.
            for (int i = 0; i < 18; i++) {
                joints[i].z = getZFromMesh(depthMap, i, 10);
            }
            // findRangeOfZ walks the list with one forward cursor, so the list must be sorted
            // ascending.
            zSet.Sort();
            findRangeOfZ(zSet, ref minZ, ref maxZ);

            // Every joint gets the same depth: the mean of the values found along the rays through
            // keypoints 2 and 5.
            float lz = (getZFromRay(depthMap, 2) + getZFromRay(depthMap, 5)) / 2.0f;
            for (int i = 0; i < 18; i++) {
                joints[i].z = lz;
            } 

            convertOp2Standard();
            Write(filePath.jointsPath);
            UnityEngine.Debug.Log("all " + All.ElapsedMilliseconds / 1000d + "s");
            filePath.selvabexDataInited = false;
            filePath.vivojointInited = true;
        }
    }

    void convertOp2Standard() {
        // bp[k] names the raw keypoint copied into standard joint k, so standard 1 takes raw 11
        // and standard 17 takes raw 0. A value of -1 marks joints 0, 4, 8, 9 to 12 and 18, which
        // are built afterwards from others.
        int[] bp = new[] { -1, 11, 12, 13, -1, 8, 9, 10, -1, -1, -1, -1, -1, 5, 6, 7, 1, 0, -1, 2, 3, 4 };
        for (int op2skeID = 0; op2skeID < jointCount; op2skeID++) {
            if (bp[op2skeID] >= 0) {
                standardJoints[op2skeID].x = joints[bp[op2skeID]].x;
                standardJoints[op2skeID].y = joints[bp[op2skeID]].y;
                standardJoints[op2skeID].z = joints[bp[op2skeID]].z;
            }
        }
        // Joint 0 is the midpoint of joints 1 and 5, shifted 15 in x, which is still in the
        // keypoints' own units.
        standardJoints[0].x = (standardJoints[1].x + standardJoints[5].x) / 2 - 15;
        standardJoints[0].y = (standardJoints[1].y + standardJoints[5].y) / 2;
        standardJoints[0].z = (standardJoints[1].z + standardJoints[5].z) / 2;

        // Joint 16 is shifted before joints 12, 18 and 9 to 11 are built from it, so all of them
        // inherit the shift.
        standardJoints[16].x = standardJoints[16].x - 20;
        standardJoints[12].x = (standardJoints[16].x + standardJoints[13].x) / 2;
        standardJoints[12].y = (standardJoints[16].y + standardJoints[13].y) / 2;
        standardJoints[12].z = (standardJoints[16].z + standardJoints[13].z) / 2;

        standardJoints[18].x = (standardJoints[16].x + standardJoints[19].x) / 2;
        standardJoints[18].y = (standardJoints[16].y + standardJoints[19].y) / 2;
        standardJoints[18].z = (standardJoints[16].z + standardJoints[19].z) / 2;

        float rate = 0.25f;
        // Joints 9, 10 and 11 sit a quarter, half and three quarters of the way from 16 to 0 in x,
        // while y and z stay at the midpoint; with 16.x=100 and 0.x=200 they get 125, 150 and 175.
        standardJoints[9].x = (1 - rate) * standardJoints[16].x + rate * standardJoints[0].x;
        standardJoints[9].y = (standardJoints[16].y + standardJoints[0].y) / 2;
        standardJoints[9].z = (standardJoints[16].z + standardJoints[0].z) / 2;

        rate = 0.5f;
        standardJoints[10].x = (1 - rate) * standardJoints[16].x + rate * standardJoints[0].x;
        standardJoints[10].y = (standardJoints[16].y + standardJoints[0].y) / 2;
        standardJoints[10].z = (standardJoints[16].z + standardJoints[0].z) / 2;

        rate = 0.75f;
        standardJoints[11].x = (1 - rate) * standardJoints[16].x + rate * standardJoints[0].x;
        standardJoints[11].y = (standardJoints[16].y + standardJoints[0].y) / 2;
        standardJoints[11].z = (standardJoints[16].z + standardJoints[0].z) / 2;

        standardJoints[15].z = standardJoints[15].z - 0.05f;
        standardJoints[21].z = standardJoints[21].z - 0.05f;

        // Pairs are evened from the inner segment outward, so a joint moved by one call becomes
        // the fixed end of the next.
        unifyLeftAndRight(ref standardJoints, 13, 14, 19, 20);
        unifyLeftAndRight(ref standardJoints, 14, 15, 20, 21); 
        unifyLeftAndRight(ref standardJoints, 1, 2, 5, 6);
        unifyLeftAndRight(ref standardJoints, 2, 3, 6, 7);
        unifyLeftAndRight(ref standardJoints, 3, 4, 7, 8);
        standardJoints = refineScale(standardJoints);

        // Joints 4 and 8 copy joints 3 and 7 with z lowered by 0.1, replacing whatever the evening
        // calls gave them.
        standardJoints[4].x = standardJoints[3].x;
        standardJoints[4].y = standardJoints[3].y;
        standardJoints[4].z = standardJoints[3].z - 0.1f;

        standardJoints[8].x = standardJoints[7].x;
        standardJoints[8].y = standardJoints[7].y;
        standardJoints[8].z = standardJoints[7].z - 0.1f;
    }
    /// <summary>
    /// Rescales eight segments, each about its first joint, so that its length divided by upbodyL
    /// (distance 0 to 16) becomes a target ratio. Segments i and i+4 share row i%4 of rL, whose
    /// columns are: measured ratio, target, default, lower bound and upper bound.
    /// </summary>
    public static Vector3[] refineScale(Vector3[] standardJoints) {
        int[,] sp = new[,] { { 13, 14 }, { 14, 15 }, { 1, 2 }, { 2, 3 }, { 19, 20 }, { 20, 21 }, { 5, 6 }, { 6, 7 } };

        float[,] rL = new[,] {
            { 0.0f, 0.0f, 0.50f, 0.40f, 0.69f },
            { 0.0f, 0.0f, 0.35f, 0.30f, 0.57f },
            { 0.0f, 0.0f, 0.90f, 0.50f, 1.06f },
            { 0.0f, 0.0f, 0.80f, 0.60f, 0.97f }
        };
        float[] rC = { 1.0f, 0.0f, 0.8f, 0.8f };
        float upbodyL = Vector3.Magnitude(standardJoints[0] - standardJoints[16]);
        for (int i = 0; i < 8; i++) {
            int peer = i % 4;
            rL[peer, 0] = Vector3.Magnitude(standardJoints[sp[i, 0]] - standardJoints[sp[i, 1]]) / upbodyL;
            // The target is rC·measured + (1−rC)·default, clamped to the row's bounds. In row 2, a
            // measured 0.4 gives 0.8·0.4+0.2·0.9=0.5, which lies inside [0.5,1.06]. Row 1 has rC
            // 0, so its target is always 0.35.
            rL[peer, 1] = rC[peer] * rL[peer, 0] + (1 - rC[peer]) * rL[peer, 2];

            if (rL[peer, 1] < rL[peer, 3]) rL[peer, 1] = rL[peer, 3];
            if (rL[peer, 1] > rL[peer, 4]) rL[peer, 1] = rL[peer, 4];
            print(string.Format("{0}: {1} {2}", i, rL[peer, 0], rL[peer, 1]));
            int x = sp[i, 0];
            int y = sp[i, 1];
            // Moving y along the line from x by the factor tmp keeps the direction and multiplies
            // the length by tmp; the row-2 example gives 0.5/0.4=1.25.
            float tmp = rL[peer, 1] / rL[peer, 0];
            standardJoints[y].x = (1 - tmp) * standardJoints[x].x + tmp * standardJoints[y].x;
            standardJoints[y].y = (1 - tmp) * standardJoints[x].y + tmp * standardJoints[y].y;
            standardJoints[y].z = (1 - tmp) * standardJoints[x].z + tmp * standardJoints[y].z;
        }
        return standardJoints;
    }
    /// <summary>
    /// Runs the same five left/right evening calls as convertOp2Standard, on an array supplied by
    /// the caller.
    /// </summary>
    public static void refineLength(ref Vector3[] standardJoints) {
        unifyLeftAndRight(ref standardJoints, 13, 14, 19, 20);
        unifyLeftAndRight(ref standardJoints, 14, 15, 20, 21);
        unifyLeftAndRight(ref standardJoints, 1, 2, 5, 6);
        unifyLeftAndRight(ref standardJoints, 2, 3, 6, 7);
        unifyLeftAndRight(ref standardJoints, 3, 4, 7, 8);
    }
    /// <summary>
    /// Slides each far end along its own segment until both lengths equal 2·ll·rl/(ll+rl), the
    /// harmonic mean; lengths 2 and 4 both become 8/3.
    /// </summary>
    static private void unifyLeftAndRight(ref Vector3[] standardJoints, int lh, int le, int rh, int re) {
        //统一左右长度
        float ll = Vector3.Magnitude(standardJoints[lh] - standardJoints[le]);
        float rl = Vector3.Magnitude(standardJoints[rh] - standardJoints[re]);
        //左=2*ll/(ll+rl)  右=2*rl/(ll+rl)
        float ll_rate = 2 * ll / (ll + rl);
        float rl_rate = 2 * rl / (ll + rl);
        standardJoints[le].x = (1 - rl_rate) * standardJoints[lh].x + rl_rate * standardJoints[le].x;
        standardJoints[le].y = (1 - rl_rate) * standardJoints[lh].y + rl_rate * standardJoints[le].y;
        standardJoints[le].z = (1 - rl_rate) * standardJoints[lh].z + rl_rate * standardJoints[le].z;

        standardJoints[re].x = (1 - ll_rate) * standardJoints[rh].x + ll_rate * standardJoints[re].x;
        standardJoints[re].y = (1 - ll_rate) * standardJoints[rh].y + ll_rate * standardJoints[re].y;
        standardJoints[re].z = (1 - ll_rate) * standardJoints[rh].z + ll_rate * standardJoints[re].z;
    }

    float skeLength(int h, int e) {
        Vector3 ja = standardJoints[h];
        Vector3 jb = standardJoints[e];
        return Vector3.Magnitude(ja - jb);
    }

    /// <summary>
    /// Because the cursor never moves back, each bin counts only the values in its own 0.4-wide
    /// slice. The backward pass replaces every count after the first with its rise over the
    /// previous bin, running high to low so that each subtraction reads an untouched count. The
    /// largest value wins, and bin 0 wins any tie with it. Sorted values 1.0,1.1,1.5,1.6,1.7 give
    /// counts 2 and 3, then 2 and 1, so the range is 1.0 to 1.4.
    /// </summary>
    void findRangeOfZ(List<float> zSet, ref float min, ref float max) {
        List<int> rangeSample = new List<int>();
        float minz = zSet[0];
        float maxz = zSet[zSet.Count - 1];
        float ring = minz;
        int cursor = 0;
        int len = 0;
        float size = 0.4f;
        while (ring <= maxz) {
            ring += size;
            rangeSample.Add(0);
            len++;
            for (; cursor < zSet.Count; cursor++) {
                if (zSet[cursor] > ring) {
                    break;
                }
                rangeSample[len - 1]++;
            }
        }

        int max2 = rangeSample[0];
        int max2Index = 0;
        for (int i = len - 1; i > 0; i--) {
            rangeSample[i] -= rangeSample[i - 1];
            if (rangeSample[i] > max2) {
                max2 = rangeSample[i];
                max2Index = i;
            }
        }
        min = minz + max2Index * size;
        max = min + size;
    }

    /// <summary>
    /// Writes one line per joint with x, y and z separated by spaces; FileMode.Create replaces any
    /// existing file.
    /// </summary>
    public void Write(string path) {
        System.IO.FileStream f2 = new FileStream(path, FileMode.Create);
        StreamWriter sw1 = new StreamWriter(f2);
        for (int i = 0; i < jointCount; i++) {
            sw1.Write(string.Format("{0} {1} {2}\n", standardJoints[i].x, standardJoints[i].y, standardJoints[i].z));
        }
        sw1.Flush();
        sw1.Close();
        f2.Close();
    }

    /// <summary>
    /// Reads only the first entry of people. pose_keypoints_2d is a flat list of triples.
    /// </summary>
    private static Vector3[] loadRawJoints(string path)
    {
        List<Vector3> js = new List<Vector3>();

        string jsontext = System.IO.File.ReadAllText(path);
        JSONNode n = JSON.Parse(jsontext);
        JSONNode p = n["people"][0]["pose_keypoints_2d"];
        for (int i = 0; i < p.Count; i += 3) {
            // The first two values of each triple are swapped: x gets the second value, y the
            // first and z the third.
            js.Add(new Vector3(p[i + 1].AsFloat, p[i].AsFloat, p[i + 2].AsFloat));
        }
        return js.ToArray();
    }

    private void OnDrawGizmos()
    {
    }


    /// <summary>
    /// Averages the nonzero raw depths inside a disc of radius 10 around keypoint t, and returns 0
    /// when none qualify. The row index is mirrored as ViDepthWidth − y − 1, while the column comes
    /// straight from x.
    /// </summary>
    private float getZFromDepth(float[,] depthMap, int t) {//depthMap为原始数据  
        int jointY = DepthMapCamManager.ViDepthWidth - (int)joints[t].y - 1;
        int jointX = (int)joints[t].x;
        int length1 = depthMap.GetLength(0);
        int length2 = depthMap.GetLength(1);
        float z = 0;
        int number = 0;
        int radius = 10;
        for (int i = -radius; i <= radius; i++) {
            for (int j = -radius; j <= radius; j++) {
                int tempY = jointY + i;
                int tempX = jointX + j;
                if (i * i + j * j <= radius * radius && tempY < length1 && tempY >= 0 && tempX < length2 && tempX >= 0 && depthMap[tempY, tempX] > 0.00001f) {
                    z += depthMap[tempY, tempX];
                    number++;
                }
            }
        }

        return number > 0 ? z / number : 0;
    }

    /// <summary>
    /// Keeps pixels in the disc of radius r whose depth lies within minZ..maxZ; radius 10 covers
    /// 317 offsets. Each kept pixel becomes a camera-space point along its ray, and the mean z of
    /// those points is returned, or 0 if none are kept.
    /// </summary>
    private float getZFromMesh(float[,] depthMap, int t, int r)
    { //depthMap为原始数据  
        int jointY = DepthMapCamManager.ViDepthWidth - (int)joints[t].y - 1;
        int jointX = (int)joints[t].x;
        int length1 = depthMap.GetLength(0);
        int length2 = depthMap.GetLength(1);
        float z = 0;
        int number = 0;
        int radius = r;
        for (int i = -radius; i <= radius; i++)
        {
            for (int j = -radius; j <= radius; j++)
            {
                int tempY = jointY + i;
                int tempX = jointX + j;
                if (i * i + j * j <= radius * radius && tempY < length1 && tempY >= 0 && tempX < length2 && tempX >= 0 && depthMap[tempY, tempX] >= minZ && depthMap[tempY, tempX] <= maxZ)
                {
                    int rayId = tempX * length1 + tempY;
                    z += DepthMapCamManager.RayToVector3(camRays[rayId], depthMap[tempY, tempX]).z;
                    vs.Add(DepthMapCamManager.RayToVector3(camRays[rayId], depthMap[tempY, tempX]));
                    zSet.Add(DepthMapCamManager.RayToVector3(camRays[rayId], depthMap[tempY, tempX]).z);
                    number++;
                }
            }
        }
        return number > 0 ? z / number : 0;
    }

    /// <summary>
    /// Finds the camera-space point behind keypoint t, searching rings of growing radius when the
    /// pixel itself maps to the origin. It then returns the z of the sample in vs within minZ..maxZ
    /// that lies closest to the line from the origin through that point, or 0 if none qualifies.
    /// </summary>
    private float getZFromRay(float[,] depthMap, int t)
    {//depthMap为原始数据  
        int jointY = DepthMapCamManager.ViDepthWidth - (int)joints[t].y - 1;
        int jointX = (int)joints[t].x;
        int length1 = depthMap.GetLength(0);
        int length2 = depthMap.GetLength(1);
        Vector3 p = DepthMapCamManager.RayToVector3(camRays[jointX * length1 + jointY], depthMap[jointY, jointX]);
        int m = 1;
        // Only offsets with i²+j² exactly m² are tried: m=1 gives the four direct neighbours, and
        // m=5 includes (3,4). The search ends once m passes the map's diagonal.
        while (p.x == 0 && p.y == 0 && p.z == 0 && m * m < length1 * length1 + length2 * length2) {
            bool flag = true;
            for (int i = -m; i <= m && flag; i++)
            {
                for (int j = -m; j <= m && flag; j++)
                {
                    int tempY = jointY + i;
                    int tempX = jointX + j;
                    if (i * i + j * j == m * m && tempY < length1 && tempY >= 0 && tempX < length2 && tempX >= 0)
                    {
                        p = DepthMapCamManager.RayToVector3(camRays[tempX * length1 + tempY], depthMap[tempY, tempX]);
                        if (p.z != 0) flag = false;
                    }
                }
            }
            m++;
        }
        float minz = 0;
        float minDis = 100000;
        // Because the line starts at the camera origin, this picks the gathered sample nearest the
        // viewing ray through the keypoint.
        Vector3 origin = new Vector3(0, 0, 0);
        foreach (Vector3 v in vs) {
            if ( v.z >= minZ && v.z <= maxZ && jointY < length1 && jointY >= 0 && jointX < length2 && jointX >= 0) {
                float dis = DisPoint2Line(v, origin, p);
                if (dis < minDis) {
                    minz = v.z;
                    minDis = dis;
                }
            }
        }
        return minz;
    }
    
    /// <summary>
    /// Uses Pythagoras: the squared offset length minus the squared projection length leaves the
    /// squared perpendicular distance. A point (0,3,4) against the line through the origin and
    /// (0,0,1) gives 25−16=9, a distance of 3.
    /// </summary>
    private float DisPoint2Line(Vector3 point, Vector3 linePoint1, Vector3 linePoint2) {
        //向量a
        Vector3 vectorA1 = point - linePoint1;
        //向量b
        Vector3 vectorA2 = linePoint2 - linePoint1;
        //向量c
        Vector3 vectorA3 = Vector3.Project(vectorA1, vectorA2);
        //计算点到直线的距离
        return Mathf.Sqrt(Mathf.Pow(Vector3.Magnitude(vectorA1), 2) - Mathf.Pow(Vector3.Magnitude(vectorA3), 2));
    }

    //计算平面方程
    //取法向量 (y1−y0)(z2−z0)−(z1−z0)(y2−y0), (z1−z0)(x2−x0)−(x1−x0)(z2−z0), (x1−x0)(y2−y0)−(y1−y0)(x2−x0)
    private void getPlane(int v1, int v2, int v3, ref float a, ref float b, ref float c, ref float d)
    {
        Vector3 p0 = joints[v1];
        Vector3 p1 = joints[v2];
        Vector3 p2 = joints[v3];

        a = (p1.y - p0.y) * (p2.z - p0.z) - (p1.z - p0.z) * (p2.y - p0.y);
        b = (p1.z - p0.z) * (p2.x - p0.x) - (p1.x - p0.x) * (p2.z - p0.z);
        c = (p1.x - p0.x) * (p2.y - p0.y) - (p1.y - p0.y) * (p2.x - p0.x);
        // d is chosen so that p0 satisfies a·x + b·y + c·z + d = 0.
        d = 0 - (a * p0.x + b * p0.y + c * p0.z);
    }

    private float dis2panel(int v1, float a, float b, float c, float d)
    {
        // The joint's z is replaced by 0 before the usual |ax+by+cz+d|/|(a,b,c)| distance, so only
        // its x and y are measured against the plane.
        Vector3 p0 = new Vector3(joints[v1].x, joints[v1].y, 0);
        return Mathf.Abs(a * p0.x + b * p0.y + c * p0.z + d) / Mathf.Sqrt(a * a + b * b + c * c);
    }
}
