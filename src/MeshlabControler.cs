/*
 * Launches a batch mesh conversion through MeshConvertor.bat in the MeshLab server folder. Start
 * fills default folders, formats and UI fields and turns isPoisson on. MeshlabPoisson takes an
 * input folder, forces obj input and ply output, and copies the server path from the UI.
 * Invoke_MeshConvertor_UI then makes sure the output folder exists and starts the batch with seven
 * quoted arguments, without waiting for it. The output folder follows the IF_Meshlab_Output field
 * through its change listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class MeshlabControler : MonoBehaviour
{
    public InputField IF_Meshlab_Output;

    public InputField serverPath; // MeshlabServer.exe's dir
    public InputField XMLScriptPath;

    public string InputFolder;
    public MeshFormat InputFormat;

    public string OutputFolder;
    public MeshFormat OutputFormat;

    public WorkingDriver DefaultDriver;

    // Parameters Transfer into Meshconvertor.bat -------------------- s
    // input folder:    iFolder
    // input format:    iFormat
    // output folder:   oFolder
    // output format:   oFormat
    // MeshlabServer:   MeshlabServerPath
    // XML script:      XMLScriptPath
    public string iFolder;
    public string oFolder;
    public string iFormat;
    public string oFormat;
    // Parameters Transfer into Meshconvertor.bat -------------------- e

    public bool isPoisson = false;

    [HideInInspector]
    public string MeshlabServerPath;

    #region member enum
    public enum MeshFormat
    {
        obj,
        ply
    }

    public enum WorkingDriver
    {
        C,
        D,
        E,
        F,
        L
    }
    #endregion

    // Use this for initialization
    void Start()
    {
        // The listener is added before the field text is set below, so that assignment also runs
        // Action_outputPath and stores the same folder in oFolder again.
        IF_Meshlab_Output.onValueChanged.AddListener(Action_outputPath);

        iFolder = filePath.DesktopPath + "OneKeyShoes\\ExportedObj";
        oFolder = filePath.DesktopPath + "Poisson";
        iFormat = "obj";
        oFormat = "ply";

        serverPath.text = "D:\\Desktop\\MeshLab";
        XMLScriptPath.text = "D:\\Desktop\\MeshLab\\ScreenedPoisson.mlx";
        IF_Meshlab_Output.text = oFolder;

        // Change Poisson
        isPoisson = true;
    }


    // Update is called once per frame
    void Update()
    {

    }

    public void MeshlabPoisson(string input)
    {
        // Does nothing unless isPoisson is true; Start sets it to true.
        if (!isPoisson)
        {
            return;
        }

        iFolder = input;
        iFormat = "obj";
        oFormat = "ply";


        MeshlabServerPath = serverPath.text;
        Invoke_MeshConvertor_UI();
    }
    private void Invoke_MeshConvertor_UI()
    {
        CheckOutputFolder(oFolder);


        Process p = null;
        try
        {
            string work_dir = "Poisson";

            string meshconvertor_dir = string.Format(MeshlabServerPath);
            string xmlscript_dir = XMLScriptPath.text;
            // Argument order is XML script, input folder, input format, output folder, output
            // format, server path, and the working-folder name.
            string parameter = Quote(xmlscript_dir) + " " + Quote(iFolder) + " " + Quote(iFormat) + " " + Quote(oFolder) + " " + Quote(oFormat) + " " + Quote(MeshlabServerPath) + " " + Quote(work_dir);

            UnityEngine.Debug.Log(meshconvertor_dir);
            p = new Process();
            p.StartInfo.WorkingDirectory = meshconvertor_dir;
            p.StartInfo.FileName = "MeshConvertor.bat";
            p.StartInfo.Arguments = parameter;
            p.Start();
            // Close only releases the process handle; the batch keeps running, and errors after
            // launch are not seen here.
            p.Close();
        }
        catch (Exception)
        {
            // Reached when the batch cannot be started, for example when the working directory
            // doesn't exist.
            UnityEngine.Debug.Log("Error Ply 2 Obj!!!");
        }
    }

    // Wraps a value in quotes, dropping characters that would break out of them
    private static string Quote(string value)
    {
        // For example, a"b%c becomes "abc", with the outer quotes added; null becomes "".
        string safe = (value ?? string.Empty).Replace("\"", string.Empty).Replace("%", string.Empty);
        return "\"" + safe + "\"";
    }


    private void Action_outputPath(string path)
    {
        // Reads the field text rather than the parameter; both hold the same value when the field
        // raises the change.
        oFolder = IF_Meshlab_Output.text;
    }
    private void Action_IsPoisson(bool isPoisson_)
    {
        isPoisson = isPoisson_;
    }
    private void CheckOutputFolder(string OutputFolder)
    {
        if (!Directory.Exists(OutputFolder))
        {
            Directory.CreateDirectory(OutputFolder);
        }

    }


    #region private method 

    // For Parameters,to start mesh lab
    private string FormatEnum2String(MeshlabControler.MeshFormat mf)
    {
        // Returns the enum name in lower case, and null for values outside the enum.
        switch (mf)
        {
            case MeshFormat.obj:
                return "obj";
            case MeshFormat.ply:
                return "ply";
        }
        return null;
    }
    private string DriverEnum2String(MeshlabControler.WorkingDriver wd)
    {
        switch (wd)
        {
            case WorkingDriver.C:
                return "C";
            case WorkingDriver.D:
                return "D";
            case WorkingDriver.E:
                return "E";
            case WorkingDriver.F:
                return "F";
            case WorkingDriver.L:
                return "L";
        }
        return null;
    }

    #endregion
}
