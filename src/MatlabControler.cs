/*
 * Drives external MATLAB processing from Unity. Set_SelectVertexConfig writes a text file holding
 * a project folder, a calibration file name and a list of names, one per line. Run_SeletctVertex
 * starts the compiled executable, and Run_MatlabScript starts matlab with the script name. Both
 * run in the Matlab folder under the process's current directory and block until the program
 * exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

using Process = System.Diagnostics.Process;
using StreamReader = System.IO.StreamReader;
using StreamWriter = System.IO.StreamWriter;
using File = System.IO.File;
using FileMode = System.IO.FileMode;

public class MatlabControler : MonoBehaviour
{
    /// <summary>
    /// A relative path, resolved against the process's current directory, which is the same folder
    /// that ScriptFolder points to.
    /// </summary>
    private string SelectVertexConfigPath = "./Matlab/config_selectvertex.txt";
    private string ScriptFilename = "SelectVertex_compile";
    private string ExeFilename = "SelectVertex_compile.exe";
    /// <summary>
    /// Starts with a backslash because it is appended directly to CurrentDirectory, with no
    /// separator in between.
    /// </summary>
    private string ScriptFolder = "\\Matlab";

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Set_SelectVertexConfig(string project_folder,string calib_filname,List<string> names)
    {
        // FileMode.Create replaces any earlier config file rather than appending to it.
        FileStream fs_config = new FileStream(SelectVertexConfigPath, FileMode.Create);

        StreamWriter writer = new StreamWriter(fs_config);

        writer.WriteLine(project_folder);
        writer.WriteLine(calib_filname);
        foreach (string name in names)
        {
            writer.WriteLine(name);
        }

        writer.Flush();
        writer.Close();

        fs_config.Close();
    }

    public void Run_SeletctVertex()
    {
        string wpath = System.Environment.CurrentDirectory;
        Process myProcess = new Process();
        myProcess.StartInfo.FileName = ExeFilename;
        myProcess.StartInfo.WorkingDirectory = wpath + ScriptFolder;
        myProcess.Start();
        // Blocks the calling Unity thread until the executable exits.
        myProcess.WaitForExit();
        myProcess.Close();
    }

    public void Run_MatlabScript()
    {
        string wpath = System.Environment.CurrentDirectory;

        // The -r option runs the named script at startup, while the other options start MATLAB
        // without Java, desktop or display.
        string cmdContext = "-nojvm -nodesktop -nodisplay -r " + ScriptFilename;

        Process myProcess = new Process();
        myProcess.StartInfo.FileName = "matlab";
        myProcess.StartInfo.Arguments = cmdContext;
        myProcess.StartInfo.WorkingDirectory = wpath + ScriptFolder;

        // Redirecting the standard streams requires UseShellExecute to be false.
        myProcess.StartInfo.UseShellExecute = false;
        myProcess.StartInfo.RedirectStandardInput = true;
        myProcess.StartInfo.RedirectStandardOutput = true;
        myProcess.StartInfo.RedirectStandardError = true;

        myProcess.StartInfo.CreateNoWindow = true;
        myProcess.Start();
        // The redirected output is read as it comes, so a full pipe never blocks the script.
        myProcess.BeginOutputReadLine();
        myProcess.BeginErrorReadLine();

        // Blocks until MATLAB exits, so the caller's frame stalls for the whole run.
        myProcess.WaitForExit();
        myProcess.Close();
    }

}
