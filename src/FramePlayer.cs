/*
 * Plays back a folder of PLY mesh frames as a flip-book, where the frames are the children of this
 * object and one is shown at a time. LoadData clears the old frames and starts a loader component.
 * Update then reports progress as childCount over frameCount, and when the bar fills it rebuilds
 * gbList, backs up textures and shows frame 0. Buttons, keys, the scrollbar and the name and index
 * fields all end in PlayFrame, NextFrame or PreFrame. These activate the chosen frame, hide the
 * current one and set curFrameId. Folder and mode choices live in static fields that other scripts
 * can read.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Linq;

public class FramePlayer : MonoBehaviour
{
    /// <summary>
    /// UI for FramePlayer
    /// </summary>
    public Button Button_Play;
    public Button Button_Pause;
    public Button Button_NextFrame;
    public Button Button_PreFrame;
    public Button Button_Load;
    public Dropdown Dropdown_CurFolder;
    public Scrollbar Scrollbar_PlayBar;
    public InputField IF_LoadFolder;
    public InputField IF_FrameName;
    public InputField IF_FrameIndex;
    public Text Text_DataInfo;
    public Text Text_Console;
    public Text Text_PlaySpeed;
    public Slider Slider_PlaySpeed;
    public Toggle Toggle_Texture;
    public Toggle Toggle_Diffuse;
    public Toggle Toggle_Model;
    public Toggle Toggle_Skeleton;
    public GameObject SkeTracer;

    private static FolderType m_folderType = FolderType.ModelFolderNoTexture;
    /// <summary>
    /// Chooses the loader in LoadData: TexturedPLY uses PlyLoaderDll and NoTexturPLY uses
    /// PlyLoader.
    /// </summary>
    private static LoadingType m_loadingType = FramePlayer.LoadingType.NoTexturPLY;
    public static bool isProjectFolder = false;
    public static string m_projectFolder;
    public static string m_calibFilePath;
    /// <summary>
    /// Set by UI handlers and cleared in LateUpdate, so each flag is seen by Update only in the
    /// frame it was raised.
    /// </summary>
    public static bool isFolderChanged = false;
    public static bool isFolderTypeChanged = false;


    /// <summary>
    /// FramePlayer
    /// </summary>
    [HideInInspector]
    public static List<GameObject> gbList = new List<GameObject>();  // game objects
    /// <summary>
    /// Index into gbList of the shown frame; -1 means none is shown yet, and NextFrame from -1 goes
    /// to 0.
    /// </summary>
    public static int curFrameId = -1;
    public static string m_currentFolder = filePath.DomeImagePath + "Dome_salsa";
    public Shader shaderStandard;
    public Shader shaderTexture;
    /// <summary>
    /// Both loaders are fetched from this GameObject in Start, and LoadData picks one by
    /// m_loadingType.
    /// </summary>
    PlyLoader m_plyLoader;
    PlyLoaderDll m_plyLoaderDll;
    public ModelViewer m_modelviewer;
    bool is_update_center = false;

    public bool is_play = false;
    /// <summary>
    /// Playback time in frame units; NextFrame, PreFrame and PlayFrame reset it to 0.
    /// </summary>
    float deltatime;
    /// <summary>
    /// nameList mirrors gbList by index, and matlList holds each child's main texture as captured
    /// by BackupTextures.
    /// </summary>
    List<string> nameList = new List<string>();
    List<Texture> matlList = new List<Texture>();
    public static string curFrameName;

    /// <summary>
    /// deltatime grows by playSpeed per second and a frame advances at frame_time (1), so the speed
    /// is about playSpeed frames per second, limited by the render rate.
    /// </summary>
    float playSpeed = 10f;
    float frame_time = 1f;
    /// <summary>
    /// True only between a NextFrame call and the start of the next Update.
    /// </summary>
    public static bool ActionNextFrame = false;

    bool isChangScorble = true;
    bool isLoading = false;
    /// <summary>
    /// Number of .ply files counted by LoadData; it is the denominator of the loading progress.
    /// </summary>
    int frameCount = 0;
    /// <summary>
    /// Folder LoadData reads: the input-field text, or its model subfolder in project mode.
    /// </summary>
    string m_loadfolder;

    [HideInInspector]
    public enum Gender
    {
        male, female
    }

    [HideInInspector]
    public static Gender person_gender = Gender.male;
    /// <summary>
    /// Inspector value that Update copies into the static person_gender every frame.
    /// </summary>
    public Gender target_gender = Gender.male;
    public enum LoadingType
    {
        TexturedPLY, NoTexturPLY
    }
    /// <summary>
    /// The order must match the Dropdown_CurFolder options, because Action_ChangeFolderType casts
    /// the dropdown index straight to this enum.
    /// </summary>
    public enum FolderType
    {
        ModelFolder, ProjectFolder, ModelFolderNoTexture
    }


    void Start()
    {
        Screen.SetResolution(1080, 960, false);

        // button event
        Button_Load.onClick.AddListener(LoadData);
        Button_Play.onClick.AddListener(Action_PlayAndPause);
        Button_PreFrame.onClick.AddListener(PreFrame);
        Button_NextFrame.onClick.AddListener(NextFrame);

        // input field event
        Scrollbar_PlayBar.onValueChanged.AddListener(Action_PlayBar);
        IF_FrameName.onValueChanged.AddListener(Action_PlayFrameName);
        IF_FrameIndex.onValueChanged.AddListener(Action_PlayFrameIndex);
        Slider_PlaySpeed.onValueChanged.AddListener(Action_PlaySpeed);
        Dropdown_CurFolder.onValueChanged.AddListener(delegate {Action_ChangeFolderType(Dropdown_CurFolder); });
        // toggle event
        Toggle_Texture.onValueChanged.AddListener(Action_ShowTexture);
        Toggle_Diffuse.onValueChanged.AddListener(Action_ShowDiffuse);
        Toggle_Model.onValueChanged.AddListener(Action_ShowModel);
        Toggle_Skeleton.onValueChanged.AddListener(Action_ShowSkeleton);
        // set the first value of dropdown menu
        Dropdown_CurFolder.value = (int)FolderType.ModelFolderNoTexture;
        int dropIndex = Dropdown_CurFolder.value;
        string name = Dropdown_CurFolder.options[dropIndex].text;
        Dropdown_CurFolder.GetComponentInChildren<Text>().text = name;

        Action_ChangeFolderType(Dropdown_CurFolder);
        // The listener is added before the text is assigned so that Action_ChangeCurFolder runs
        // for the initial folder and fills m_loadfolder.
        IF_LoadFolder.onValueChanged.AddListener(Action_ChangeCurFolder);
        IF_LoadFolder.text = @"D:\Desktop\Models";

        // get component
        m_plyLoader = GetComponent<PlyLoader>();
        m_plyLoaderDll = GetComponent<PlyLoaderDll>();
        // Assigning the slider runs Action_PlaySpeed when the value changes, which updates the
        // speed label.
        Slider_PlaySpeed.value = playSpeed;
    }

    // Update is called once per frame
    void Update()
    {
        person_gender = target_gender;
        ActionNextFrame = false;
        // if change the Folder name but no folderType change,update
        if (isFolderTypeChanged || (isProjectFolder && isFolderChanged))
        {
            m_loadfolder = FindModelFolder(m_currentFolder);
        }

        FramePlayEvent();
        // Loaders add frames as children, so childCount is both the loaded count and the progress
        // numerator.
        int curFrameNum = this.transform.childCount;
        if (is_play)
        {
            // 自动播放
            NextFrame_Smooth();
        }
        Text_DataInfo.text = "Frame: " + curFrameNum.ToString() + " frames";

        // if model is loaded
        if (isLoading)
        {
            // remove event listener
            Scrollbar_PlayBar.onValueChanged.RemoveListener(Action_PlayBar);
            // clear the value
            Scrollbar_PlayBar.value = 0;
            // add the value
            Scrollbar_PlayBar.onValueChanged.AddListener(Action_PlayBar);
            // chang the Process of the loading
            Scrollbar_PlayBar.size = curFrameNum * 1f / frameCount;

            // Progress is childCount over frameCount; for example, 25 of 50 files gives a handle
            // size of 0.5. The listener is detached while the value is zeroed so that
            // Action_PlayBar does not pause or seek during loading.
            Button_Load.interactable = false;
        }

        // if loading complete
        if (Scrollbar_PlayBar.size > (1 - 0.00001))
        {
            // show first frame
            isLoading = false;
            // Reached once the handle fills the bar to within 1e-5. Shrinking it back to 0.02
            // keeps this block from running again until the next load.
            Scrollbar_PlayBar.size = 0.02f;
            Button_Load.interactable = true;
            Button_Play.interactable = true;
            Button_NextFrame.interactable = true;
            Button_PreFrame.interactable = true;
            Scrollbar_PlayBar.interactable = true;

            // gbList must be rebuilt before BackupTextures and PlayFrame(0). ClearData set
            // curFrameId to -1, so frame 0 is not skipped as already shown.
            UpdateModelCenter();
            UpdatePlayer();
            BackupTextures();
            PlayFrame(0);
        }
        if (curFrameId >= 0 && curFrameId < gbList.Count)
        {
            curFrameName = gbList[curFrameId].name;
        }

        // Acts only while gbList is still empty and children exist, which is the state during
        // loading.
        UpdateModelCenter();

    }
    private void LateUpdate()
    {
        isFolderChanged = false;
        isFolderTypeChanged = false;
    }
    /// <summary>
    /// keyboard control
    /// </summary>
    void FramePlayEvent()
    {
        // ignore keys while an input field has the focus
        if (IsFocusOnInputText())
        {
            // Keys are ignored while an input field has focus, so typing a frame name does not
            // step frames.
            return;
        }

        // check the load
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Space loads when nothing is loaded and otherwise toggles playback.
            if (gbList.Count == 0)
            {
                LoadData();
            }
            else
            {
                Action_PlayAndPause();
            }
        }

        if (gbList.Count == 0)
        {
            return;
        }
        // play button
        if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
        {
            PreFrame();
        }
        if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            NextFrame();
        }
    }

    bool IsFocusOnInputText()
    {
        // True only when the selected UI object carries an InputField.
        if(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
        {
            return false;
        }
        if(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
        {
            return true;
        }
        return false;
    }
    void NextFrame_Smooth()
    {
        // Example: at speed 10 and 60 renders per second, each render adds about 0.167, so a frame
        // advances about every 6 renders.
        deltatime += (Time.deltaTime * playSpeed);

        if (deltatime >= frame_time)
        {
            NextFrame();
        }
    }

    void Action_ChangeFolderType(Dropdown change)
    {
        m_folderType = (FolderType)(change.value);
        if (m_folderType == FolderType.ProjectFolder)
        {// project
            // Project mode makes the next Update point m_loadfolder at the model subfolder, and it
            // also publishes the folder as the project path.
            isFolderTypeChanged = true;
            isProjectFolder = true;
            m_loadingType = LoadingType.NoTexturPLY;
            m_projectFolder = m_currentFolder;
            filePath.DomeProjectPath = m_projectFolder;
        }
        else if (m_folderType == FolderType.ModelFolder)
        {
            // Model-folder modes load directly from m_loadfolder and differ only in the loader
            // used.
            isProjectFolder = false;
            m_loadingType = LoadingType.TexturedPLY;
        }
        else if (m_folderType == FolderType.ModelFolderNoTexture)
        {
            isProjectFolder = false;
            m_loadingType = LoadingType.NoTexturPLY;
        }
    }

    /// <summary>
    /// show the play speed of image
    /// </summary>
    void Action_PlaySpeed(float f)
    {
        playSpeed = f;
        // The label shows the integer speed padded to two characters, e.g. 5 gives "X 5" and 12
        // gives "X12".
        Text_PlaySpeed.text = "X" + ((int)f).ToString().PadLeft(2, ' ');
    }

    void Action_ChangeCurFolder(string s)
    {
        m_loadfolder = s;
        m_currentFolder = s;
        // In project mode this flag makes the next Update replace m_loadfolder with the model
        // subfolder.
        isFolderChanged = true;
        if (isProjectFolder)
        {
            // Writes back the same text, so the input field raises no second change event.
            IF_LoadFolder.text = s;
            m_projectFolder = s;
            filePath.DomeProjectPath = m_projectFolder;
        }
    }

    void Action_PlayFrameIndex(string s)
    {
        int index;
        // Non-numeric text is ignored, and PlayFrame rejects indices out of range.
        if (!int.TryParse(s, out index)) { return; }
        if (index == curFrameId) { return; }
        PlayFrame(index);
    }

    void Action_PlayFrameName(string s)
    {
        int index = -1;
        // If names repeat, the last match wins.
        for (int i = 0; i < nameList.Count; ++i)
        {
            if (s == nameList[i])
                index = i;
        }
        if (index < 0) { return; }
        if (index == curFrameId) { return; }
        PlayFrame(index);
    }

    void Action_PlayBar(float x)
    {
        // Dragging the bar pauses playback first.
        if (is_play)
        {
            Action_PlayAndPause();
        }
        // The bar position is mapped to a frame: with 10 frames, x = 0.35 gives ceil(3.5) - 1 = 3,
        // and x = 0 is clamped to 0.
        int index = Mathf.Max(0, (int)(Mathf.Ceil(x * gbList.Count)) - 1);
        PlayFrame(index);
    }

    private void PlayFrame(int index)
    {
        // Out-of-range indices and the frame already shown are ignored.
        if (index < 0 || index >= gbList.Count)
        {
            return;
        }
        if (index == curFrameId)
        {
            return;
        }
        foreach (GameObject go in gbList)
        {
            go.SetActive(false);
        }
        gbList[index].SetActive(true);
        UpdateDescribe(index);
        curFrameId = index;
        // Resetting the timer makes auto-play hold the new frame for a full frame time.
        deltatime = 0;
    }

    /// <summary>
    /// show detailed information
    /// </summary>
    ///
    void Action_ShowTexture(bool isShow)
    {
        if (isShow)
        {
            // Restores textures by child index, so matlList must have been filled by
            // BackupTextures from the same children.
            for (int index = 0; index < matlList.Count; index++)
            {
                transform.GetChild(index).GetComponent<MeshRenderer>().material.mainTexture = matlList[index];
            }
        }
        else
        {
            // Hiding clears only the live material texture; the backup in matlList stays.
            foreach (Transform t in gameObject.transform)
            {
                t.GetComponent<MeshRenderer>().material.mainTexture = null;
            }
        }
    }

    void Action_ShowDiffuse(bool isDiffuse)
    {
        if (isDiffuse)
        {
            // On selects shaderStandard for every child and off selects shaderTexture.
            for (int index = 0; index < transform.childCount; index++)
            {
                transform.GetChild(index).GetComponent<MeshRenderer>().material.shader = shaderStandard;
            }
        }
        else
        {
            for (int index = 0; index < transform.childCount; index++)
            {
                transform.GetChild(index).GetComponent<MeshRenderer>().material.shader = shaderTexture;
            }
        }
    }

    void Action_ShowModel(bool isModel)
    {
        if (isModel)
        {
            // Toggles this whole object and with it every frame.
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void Action_ShowSkeleton(bool isSke)
    {
        if (isSke)
        {
            SkeTracer.SetActive(true);
        }
        else
        {
            SkeTracer.SetActive(false);
        }
    }
    void NextFrame()
    { 
        if (gbList.Count == 0) return;
            // The index wraps: with 5 frames, 4 goes to 0, and -1 also goes to 0.
            int next_index = (curFrameId + 1) % gbList.Count;
        // curFrameId is clamped to 0 first so that indexing is valid when no frame was shown yet.
        curFrameId = Mathf.Max(0, curFrameId) % gbList.Count;


        gbList[curFrameId].SetActive(false);
        gbList[next_index].SetActive(true);
        ActionNextFrame = true;
            curFrameId = next_index;
           

        
        UpdateDescribe(curFrameId);
        deltatime = 0;
    }

    void PreFrame()
    {
        if (gbList.Count == 0) return;
        // The index wraps backwards: with 5 frames, 0 goes to 4 and -1 goes to 3.
        int pre_index = (gbList.Count + curFrameId - 1) % gbList.Count;
        curFrameId = Mathf.Max(0, curFrameId) % gbList.Count;

        gbList[curFrameId].SetActive(false);
        gbList[pre_index].SetActive(true);
        UpdateDescribe(pre_index);
        curFrameId = pre_index;

       

        deltatime = 0;
    }
    // 播放暂停键
    public void Action_PlayAndPause()
    {
        // Pausing leaves the current frame visible.
        if (is_play)
        {
            is_play = false;
            ExchangePlayButtonIcon();
            deltatime = 0;
        }
        else
        {
            // Starting play rebuilds gbList from the children, hides all frames and sets a large
            // deltatime, so the next Update advances immediately and shows a frame.
            UpdatePlayer();
            if (gbList.Count == 0)
            {
                return;
            }
            CheckDataValidity();

            foreach (GameObject go in gbList)
            {
                go.SetActive(false);
            }
            is_play = true;
            ExchangePlayButtonIcon();
            deltatime = 100000;
        }
    }
    public void ExchangePlayButtonIcon()
    {
        // Swaps the sprites of the two buttons, so the Play button shows the other icon and a
        // second call restores it.
        Sprite temp = this.Button_Play.gameObject.GetComponent<Image>().sprite;
        Button_Play.gameObject.GetComponent<Image>().sprite = Button_Pause.gameObject.GetComponent<Image>().sprite;
        Button_Pause.gameObject.GetComponent<Image>().sprite = temp;
    }

    /// <summary>
    /// whether the data is valid
    /// </summary>
    public bool CheckDataValidity()
    {
        // Valid data needs at least one frame and exactly one backed-up texture per frame;
        // otherwise the reason is written to the console text.
        if (gbList.Count == 0)
        {
            Text_Console.text = "Error: Not Load Models!";
            return false;
        }
        if (gbList.Count != matlList.Count)
        {
            Text_Console.text = "Error: Models and Textures don't match!";
            return false;
        }
        return true;
    }
    public void UpdateDescribe(int index)
    {
        // Writing these fields fires Action_PlayFrameName and Action_PlayFrameIndex, which call
        // PlayFrame only for an index other than curFrameId. The bar listener is detached so that
        // setting the value, e.g. 3 of 10 frames as 0.3, does not seek.
        IF_FrameName.text = gbList[index].name;
        IF_FrameIndex.text = index.ToString();
        Scrollbar_PlayBar.onValueChanged.RemoveListener(Action_PlayBar);
        Scrollbar_PlayBar.value = ((float)index) / gbList.Count;
        Scrollbar_PlayBar.onValueChanged.AddListener(Action_PlayBar);
        isChangScorble = true;
    }

    /// <summary>
    ///  collect the loaded frames
    /// </summary>
    public void UpdatePlayer()
    {
        // Rebuilds the frame list from the direct children in hierarchy order. The bar gets one
        // step per frame.
        gbList.Clear();
        foreach (Transform child in this.transform)
        {
            gbList.Add(child.gameObject);
        }
        Scrollbar_PlayBar.numberOfSteps = gbList.Count;
        nameList.Clear();
        foreach (GameObject go in gbList)
        {
            nameList.Add(go.name);
        }
    }

    public void UpdateList()
    {

    }

    //Dome calibration
    public static string FindGlobalRTFile(string projectFolder)
    {
        // Returns null when the xml subfolder is missing and otherwise the first match. If nothing
        // matches, indexing the empty result throws and the exception is rethrown.
        string xmlFolder = projectFolder + "\\xml\\";
        if (!Directory.Exists(xmlFolder))
        {
            return null;
        }
        try
        {
            string file = Directory.GetFiles(xmlFolder, "global_RT*.xml")[0];
            return file;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public static string FindCalibrationFile(string projectFolder)
    {
        // Same lookup for the calibration xml; if nothing matches, a message is logged and the
        // exception is rethrown.
        string xmlFolder = projectFolder + "\\xml\\";
        if (!Directory.Exists(xmlFolder))
        {
            return null;
        }
        try
        {
            string file = Directory.GetFiles(xmlFolder, "Calib*.xml")[0];
            return file;
        }
        catch (Exception)
        {
            Debug.Log("No global rt file!");
            throw;
        }
    }

    /// <summary>
    /// These helpers append a fixed subfolder: a project folder "P" gives "P\skeleton\".
    /// </summary>
    public static string FindSkeletonFolder(string projectFolder)
    {
        return projectFolder + "\\skeleton\\";
    }
    public static string FindMaskFolder(string projectFolder)
    {
        return projectFolder + "\\mask\\";
    }

    public static string FindModelFolder(string projectFolder)
    {
        return projectFolder + "\\model\\";
    }

    public static string FindOutputFolder(string projectFolder)
    {
        return projectFolder + "\\output_obj\\";
    }

    public static string FindIndexCutFolder(string projectFolder)
    {
        return projectFolder + "\\indexCut\\";
    }

    public void ClearData()
    {
        // Lists and counters are reset together so that gbList, nameList and matlList stay
        // index-aligned.
        gbList.Clear();
        nameList.Clear();
        matlList.Clear();
        frameCount = 0;
        foreach (Transform child in this.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        // Destroy takes effect only at the end of the frame, so the children are detached to make
        // childCount drop to 0 at once for the progress count.
        this.transform.DetachChildren();
        curFrameId = -1;
    }
    public void LoadData()
    {
        // Loading needs an existing folder with at least one ".ply" file.
        if (!CheckFileExist(m_loadfolder, ".ply"))
        {
            return;
        }
        Button_Load.interactable = false;
        Button_Play.interactable = false;
        Button_NextFrame.interactable = false;
        Button_PreFrame.interactable = false;
        Scrollbar_PlayBar.interactable = false;
        ClearData();
        isLoading = true;
        // frameCount must be set before loading, since Update divides by it.
        frameCount = Directory.GetFiles(m_loadfolder, "*.ply").Length;
        switch (m_loadingType)
        {
            case LoadingType.TexturedPLY:
                m_plyLoaderDll.LoadFromFolder(m_loadfolder);
                break;
            case LoadingType.NoTexturPLY:
                m_plyLoader.LoadFromFolder(m_loadfolder);
                break;
            default:
                break;
        }
        is_update_center = true;

        // UpdatePlayer runs here and again when loading completes in Update.
        UpdatePlayer();
        if (isProjectFolder)
        {
            // In project mode the gender and the calibration file path are read from the project
            // folder.
            LoadGender();
            m_calibFilePath = FindCalibrationFile(m_projectFolder);
        }
    }

    void LoadGender()
    {
        // The first line must be an integer: 0 gives male and 1 gives female. Any other text makes
        // int.Parse throw.
        string file = m_projectFolder + "/gender.txt";
        using (StreamReader sr = new StreamReader(File.OpenRead(file)))
        {
            string Str = sr.ReadLine();
            person_gender = (Gender)(int.Parse(Str));
            sr.Close();
        }
    }

    public Texture2D LoadTexture(string file)
    {
        // The 4×4 size is a placeholder, because LoadImage resizes the texture to the decoded
        // image.
        Texture2D Tex2D = new Texture2D(4, 4);
        Tex2D.LoadImage(File.ReadAllBytes(file));
        return Tex2D;
    }

    public void BackupTextures()
    {
        // Captures each child's current main texture by child index for Action_ShowTexture to
        // restore.
        matlList.Clear();
        foreach (Transform t in gameObject.transform)
        {
            matlList.Add(t.GetComponent<MeshRenderer>().material.mainTexture);
        }
    }

    public void UpdateModelCenter()
    {
        is_update_center = true;
        // Runs only before gbList is filled but after the loader has added children.
        if (gbList.Count == 0 && transform.childCount != 0 )
        {
            // get the first frame
            GameObject child = gameObject;
            MeshFilter mf = null;
            // Walks down the first-child chain until it reaches a node that has a MeshFilter and
            // no children.
            do
            {
                mf = child.transform.GetChild(0).GetComponent<MeshFilter>();
                child = child.transform.GetChild(0).gameObject;
            } while (mf == null || child.transform.childCount != 0);

            Mesh mesh = mf.mesh;
            Vector3[] vertices = mesh.vertices;

            Vector3 center = Vector3.zero;
            // Each vertex goes through this object's transform and the points are averaged; for
            // example, (0,0,0) and (2,0,0) under an identity transform give (1,0,0).
            foreach (Vector3 v in vertices)
            {
                center += transform.TransformPoint(v);
            }
            center /= (vertices.Length);
            m_modelviewer.ResetCenter(center);
            m_modelviewer.InitCamera();
        }
        return;
    }

    private bool CheckFileExist(string s, string ext)
    {
        // Returns false for a missing folder. The extension compare is exact and case-sensitive,
        // so ".PLY" files do not count.
        if (!Directory.Exists(s))
        {
            return false;
        }
        DirectoryInfo targerFolder = new DirectoryInfo(s);
        var dirs = targerFolder.GetFiles();
        foreach (FileInfo f in dirs)
        {
            if (f.Extension.Equals(ext))
            {
                return true;
            }
        }
        return false;
    }
}
