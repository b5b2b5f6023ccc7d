/*
 * On start, moves the skinned body so that its highest vertex lands on the highest vertex of the
 * target mesh, by translation only. The two objects are looked up by name in Start, so both must
 * exist in the scene when it runs. The rest are static helpers that split a 4x4 transform into
 * translation, rotation and scale, or build a translation matrix. DecomposeMatrix,
 * SetTransformFromMatrix and MoveTransformFromMatrix all go through the same three Extract
 * helpers, and MatrixToQuaternion falls back on ExtractRotationFromMatrix.
 */
using UnityEngine;

public class alignBodyAndHead : MonoBehaviour {
    public Vector3 relativePoint;
    Matrix4x4 mat;
    Vector3 body_head;
    Vector3 target_head;
    // Use this for initialization
    void Start() {
        GameObject body = GameObject.Find("male_bs_all");
        GameObject target = GameObject.Find("target");
        body_head = getbodyHead(body);
        target_head = getHead(target);
        print(body_head);
        print(target_head);
        print(body_head - target_head);
        // Adding target_head minus body_head shifts the whole body without rotating or scaling it;
        // for example, a body head at (0,1.8,0) and a target head at (0.2,1.7,0) move the body by
        // (0.2,-0.1,0).
        body.transform.position = body.transform.position - body_head + target_head;
    }
    // Update is called once per frame
    void Update() {

    }
    /// <summary>
    /// Returns the vertex with the largest local y from the first MeshFilter in go or its children,
    /// in world space. Because the test is strict, ties keep the first vertex found.
    /// </summary>
    Vector3 getHead(GameObject go) {
        MeshFilter filter = go.GetComponentInChildren<MeshFilter>();
        Mesh mesh = filter.mesh;
        Vector3[] vertices = mesh.vertices;
        int num = vertices.Length;
        float maxh = float.MinValue;
        int index = -100000;
        for (int i = 0; i < num; i++) {
            if (vertices[i].y > maxh) {
                index = i;
                maxh = vertices[i].y;
            }
        }
        print(string.Format("target: {0}", index));
        return filter.transform.TransformPoint(vertices[index]);
    }

    /// <summary>
    /// Uses the same highest-vertex search as getHead, but on a SkinnedMeshRenderer. BakeMesh
    /// snapshots the current posed shape into a new mesh, so the result follows the pose rather
    /// than the bind-pose vertices.
    /// </summary>
    Vector3 getbodyHead(GameObject go) {
        Mesh mesh = new Mesh();
        SkinnedMeshRenderer skin = go.GetComponentInChildren<SkinnedMeshRenderer>();
        skin.BakeMesh(mesh);
        Vector3[] vertices = mesh.vertices;
        int num = vertices.Length;
        float maxh = float.MinValue;
        int index = -100000;
        for (int i = 0; i < num; i++) {
            if (vertices[i].y > maxh) {
                index = i;
                maxh = vertices[i].y;
            }
        }
        print(index);
        return skin.transform.TransformPoint(vertices[index]);
    }

    void OnDrawGizmos() {

    }
    public static readonly Quaternion IdentityQuaternion = Quaternion.identity;
    public static readonly Matrix4x4 IdentityMatrix = Matrix4x4.identity;


    /// <summary>
    /// Reads the last column, which holds the translation in Unity's column-vector layout.
    /// </summary>
    public static Vector3 ExtractTranslationFromMatrix(ref Matrix4x4 matrix) {
        Vector3 translate;
        translate.x = matrix.m03;
        translate.y = matrix.m13;
        translate.z = matrix.m23;
        return translate;
    }

    public static Quaternion MatrixToQuaternion(ref Matrix4x4 mat) {
        // The scale is divided out of the columns first. s is the quaternion's w, from the trace. For
        // the identity matrix s is 1 and x, y and z come out 0; near a half turn s goes to 0, so the
        // rotation is taken from the columns instead.
        Vector3 scale = ExtractScaleFromMatrix(ref mat);
        // Right-multiplying by Scale(1/sx,1/sy,1/sz) divides column k by its length, which leaves
        // the rotation part for the trace test below.
        Matrix4x4 m = mat * Matrix4x4.Scale(new Vector3(1 / scale.x, 1 / scale.y, 1 / scale.z));
        float s = (Mathf.Sqrt(Mathf.Max(0, 1 + m.m00 + m.m11 + m.m22)) / 2);
        if (s < 0.1f) return ExtractRotationFromMatrix(ref m);
        // For a rotation matrix, each off-diagonal difference equals 4·w times one axis component,
        // so dividing by 4s gives x, y and z.
        Quaternion q = new Quaternion((m.m21 - m.m12) / (4 * s), (m.m02 - m.m20) / (4 * s), (m.m10 - m.m01) / (4 * s), s);
        return q;
    }

    /// <summary>
    /// Uses the third column as forward and the second as up; LookRotation needs only their
    /// directions, so column lengths do not affect the result.
    /// </summary>
    public static Quaternion ExtractRotationFromMatrix(ref Matrix4x4 matrix) {
        Vector3 forward;
        forward.x = matrix.m02;
        forward.y = matrix.m12;
        forward.z = matrix.m22;

        Vector3 upwards;
        upwards.x = matrix.m01;
        upwards.y = matrix.m11;
        upwards.z = matrix.m21;
        return Quaternion.LookRotation(forward, upwards);
    }

    public static Vector3 ExtractScaleFromMatrix(ref Matrix4x4 matrix) {
        Vector3 scale;
        // Each factor is the length of a whole column, including its bottom-row entry. A column
        // (2,0,0,0) gives a scale of 2, and a negative scale comes out positive.
        scale.x = new Vector4(matrix.m00, matrix.m10, matrix.m20, matrix.m30).magnitude;
        scale.y = new Vector4(matrix.m01, matrix.m11, matrix.m21, matrix.m31).magnitude;
        scale.z = new Vector4(matrix.m02, matrix.m12, matrix.m22, matrix.m32).magnitude;
        return scale;
    }

    public static void DecomposeMatrix(ref Matrix4x4 matrix, out Vector3 localPosition, out Quaternion localRotation, out Vector3 localScale) {
        localPosition = ExtractTranslationFromMatrix(ref matrix);
        localRotation = MatrixToQuaternion(ref matrix);
        localScale = ExtractScaleFromMatrix(ref matrix);
    }

    public static void SetTransformFromMatrix(Transform transform, ref Matrix4x4 matrix) {
        transform.localPosition = ExtractTranslationFromMatrix(ref matrix);
        transform.localRotation = MatrixToQuaternion(ref matrix);
        transform.localScale = ExtractScaleFromMatrix(ref matrix);
    }

    public static void MoveTransformFromMatrix(Transform transform, ref Matrix4x4 matrix) {
        // The matrix is applied on top of the object's current world matrix, and the product is
        // then written into the local position, rotation and scale fields.
        Matrix4x4 tmp = matrix * transform.localToWorldMatrix;
        transform.localPosition = ExtractTranslationFromMatrix(ref tmp);
        transform.localRotation = MatrixToQuaternion(ref tmp);
        transform.localScale = ExtractScaleFromMatrix(ref tmp);
    }

    /// <summary>
    /// Starts from identity, so the rotation and scale part stays unchanged and only the last
    /// column carries the offset.
    /// </summary>
    public static Matrix4x4 TranslationMatrix(Vector3 offset) {
        Matrix4x4 mat = IdentityMatrix;
        mat.m03 = offset.x;
        mat.m13 = offset.y;
        mat.m23 = offset.z;
        return mat;
    }

}
