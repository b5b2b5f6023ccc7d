using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SkeEditor : MonoBehaviour {
    public Button Button_Load;

    public InputField IF_Path;
    public InputField IF_Pattern;
    public List<List<Vector3>> skeletons = new List<List<Vector3>>();
    // Use this for initialization
    void Start() {
        // Clicking the load button runs LoadSke; the listener is added once, at start.
        Button_Load.onClick.AddListener(LoadSke);
    }

    // Update is called once per frame
    void Update() {

    }

    // Reads each file of the folder whose name matches the pattern, in name order, "x y z" a line.
    public void LoadSke() {
        skeletons.Clear();
        string[] files = Directory.GetFiles(IF_Path.text, IF_Pattern.text);
        Array.Sort(files);
        foreach (string file in files) {
            List<Vector3> ske = new List<Vector3>();
            foreach (string curLine in File.ReadAllLines(file)) {
                string[] point_i = curLine.Split(' ');
                ske.Add(new Vector3(float.Parse(point_i[0], CultureInfo.InvariantCulture), float.Parse(point_i[1], CultureInfo.InvariantCulture), float.Parse(point_i[2], CultureInfo.InvariantCulture)));
            }
            skeletons.Add(ske);
        }
    }
}
