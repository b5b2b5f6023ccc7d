/*
 * Renders two bodies through this camera, a posed copy of the parametric body's skinned mesh and a
 * mesh taken from the target, and passes each rendered frame through mat_depthNormal.
 * PrepareDepthRender must run first: it bakes the parametric mesh, clones both templates under a
 * shared anchor, can re-center that anchor, and binds a 512x424 render texture to the camera.
 * Between that call and DestoryDepthRender, SetPMMesh refreshes the posed mesh and GetDepthMap
 * renders and reads pixels back. The E key flips the _showNormalColors flag that Update pushes to
 * the material.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DepthNormalRender : MonoBehaviour
{
    public RenderEngine m_renderEngine;
    public Material mat_depthNormal;
    public GameObject Template_ForRender_PM; //要输出图片的物体模板（PM)
    public GameObject Template_ForRender_Target; //要输出图片的物体模板（记录）
    public GameObject ForRender_Anchor;  //把两个要输出的物体放在一起的锚点物体                                    

    GameObject GOForRender_PM; //实际要输出图片的物体
    GameObject GOForRender_Target; //实际要输出图片的物体
    GameObject parametricBody; //参数化人体
    GameObject targetGO; //真实人体
    SkinnedMeshRenderer smr_PM; //参数化物体的SkinnedMeshRenderer
    Mesh mesh_PM; //参数化人体的mesh
    Mesh mesh_Target; //真实人体的mesh
    Camera cam; //获取颜色和深度的camera
    Texture2D camTex; //camera拍摄的画面
    RenderTexture m_renderTexture;
    private int cameraWidth = 512;//camera拍摄的画面大小和kinect一样
    private int cameraHeight = 424;
    private bool showNormalColors = true;
    /* 以下是初始化 */

    // Use this for initialization
    void Start()
    {
        cam = GetComponent<Camera>();
        cam.depthTextureMode = DepthTextureMode.DepthNormals;
        SetDepthOrNormalForRender(true);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            showNormalColors = !showNormalColors;
        }
        // The flag is written every frame, so a value set by another caller of
        // SetDepthOrNormalForRender lasts only until the next Update.
        SetDepthOrNormalForRender(showNormalColors);
    }

    //给camera设置一个视野以解决这样设置后图片中间和四周有很大空白的问题
    void SetCamera()
    {
        // Centers a 512x424 viewport on the screen in normalized units; on a 1024x768 screen this
        // gives x 0.25, y about 0.224, width 0.5 and height about 0.552.
        float viewX = (Screen.width - cameraWidth) / 2.0f / Screen.width;
        float viewY = (Screen.height - cameraHeight) / 2.0f / Screen.height;
        float viewW = (float)cameraWidth / Screen.width;
        float viewH = (float)cameraHeight / Screen.height;
        cam.rect = new Rect(viewX, viewY, viewW, viewH);
    }

    //参数化人体是一直变化的，每帧获取SkinnedMeshRenderer然后给颜色模型输出模板的Mesh赋值
    public void SetPMMesh()
    {
        // Needs mesh_PM, smr_PM and the cloned object from PrepareDepthRender; before that call
        // they are null.
        smr_PM.BakeMesh(mesh_PM);
        GOForRender_PM.GetComponent<MeshFilter>().mesh = mesh_PM;
    }

    public void SetTargetMesh()
    {
        GOForRender_Target.GetComponent<MeshFilter>().sharedMesh = mesh_Target;
    }

    public void SetDepthOrNormalForRender(bool showNormalColors)
    {
        //调用_showNormalColors开关调整深度图（true）和颜色编码的法向图(false)
        if (showNormalColors)
        {
            mat_depthNormal.SetFloat("_showNormalColors", 1f);
        }
        else
        {
            mat_depthNormal.SetFloat("_showNormalColors", 0f);
        }
    }

    //记录结束时让颜色模型输出模板不再显示(mesh为空）
    public void RemovePMMesh()
    {
        GOForRender_PM.GetComponent<MeshFilter>().mesh = null;
    }

    public void RemoveTargetMesh()
    {
        GOForRender_Target.GetComponent<MeshFilter>().mesh = null;
    }

    //摄像机render
    public Texture2D GetDepthMap()
    {
        cam.Render();
        // ReadPixels reads from RenderTexture.active, which PrepareDepthRender set to
        // m_renderTexture. camTex is reused, so the texture returned by one call is overwritten by
        // the next.
        camTex.ReadPixels(new Rect(0, 0, cameraWidth, cameraHeight), 0, 0);
        camTex.Apply();
        return camTex;
    }

    //第1、开始录制时进入
    public void PrepareDepthRender(GameObject pm, GameObject target,bool isKinect)
    {
        parametricBody = pm;
        targetGO = target;
        mesh_PM = new Mesh();

        smr_PM = pm.GetComponentInChildren<SkinnedMeshRenderer>(); //这里写path可能无法获取因为不再是parametricBody._nvertices的object，而变成了ContactBody--根据颜色模型代码确定
        smr_PM.BakeMesh(mesh_PM);
        mesh_PM.RecalculateNormals();
        mesh_PM.RecalculateBounds();
        mesh_Target = MeshUtils.GetGlobalMesh(target);
        GOForRender_PM = Instantiate(Template_ForRender_PM);
        GOForRender_PM.transform.parent = ForRender_Anchor.transform;
        GOForRender_Target = Instantiate(Template_ForRender_Target);
        GOForRender_Target.transform.parent = ForRender_Anchor.transform;

        //根据初始化参数化人体和真实人体的mesh的此时坐标来调整锚点位置
        if (!isKinect)
        {
            // The anchor is moved only when the source is not a Kinect.
            Adjust_GoForRender(mesh_PM, mesh_Target);
        }
        camTex = new Texture2D(cameraWidth, cameraHeight, TextureFormat.RGBAFloat, false);
        m_renderTexture = new RenderTexture(cameraWidth, cameraHeight, 1);
        RenderTexture.active = m_renderTexture;
        cam.targetTexture = m_renderTexture;
    }

    //第三停止
    public void DestoryDepthRender()
    {
        // The camera and the active target are released before the render texture is destroyed.
        cam.targetTexture = null;
        RenderTexture.active = null;
        Destroy(m_renderTexture);
        Destroy(GOForRender_PM);
        Destroy(GOForRender_Target);
        Destroy(camTex);
        Destroy(mesh_PM);
        Destroy(mesh_Target);
    }

    /// <summary>
    /// Unity calls this after the camera renders, and every frame is drawn through the material.
    /// </summary>
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        //将shader material挂载上
        Graphics.Blit(source, destination, mat_depthNormal);
    }

    void Adjust_GoForRender(Mesh mesh1, Mesh mesh2)
    {
        List<Vector3> combine = new List<Vector3>();
        combine.AddRange(mesh1.vertices);
        combine.AddRange(mesh2.vertices);
        // The centroid of both meshes' vertices together, so the mesh with more vertices pulls it
        // further: 100 vertices averaging (0,1,0) and 300 averaging (2,1,0) give (1.5,1,0).
        Vector3 target = new Vector3(combine.Average(x => x.x), combine.Average(x => x.y), combine.Average(x => x.z));
        Vector3 delta = target - Vector3.zero;
        //给两个物体的GameObject的共同父物体锚点设置坐标       
        Vector3 startPos = new Vector3(0, 0, 2f);
        // With that centroid the anchor goes to (-1.5,-1,2) and is then turned 180 degrees about
        // y.
        ForRender_Anchor.transform.position = startPos - delta;
        ForRender_Anchor.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
    }

    public Texture2D CaptureCameraTexture(string path = null)
    {
        // Each call makes a new texture that the caller must destroy.
        Texture2D depthCamTex = new Texture2D(cameraWidth, cameraHeight, TextureFormat.RGBAFloat, false);

        RenderTexture m_renderTexture = new RenderTexture(Screen.width, Screen.height, 1);

        cam.targetTexture = m_renderTexture;
        cam.Render();
        RenderTexture.active = m_renderTexture;
        depthCamTex.ReadPixels(new Rect(0, 0, cameraWidth, cameraHeight), 0, 0);
        // Afterwards the camera has no target texture, even if PrepareDepthRender had bound one.
        cam.targetTexture = null;
        RenderTexture.active = null;
        Destroy(m_renderTexture);
        return depthCamTex;
    }
}
