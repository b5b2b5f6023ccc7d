using UnityEngine;
using UnityEngine.UI;

public class SkeEditor : MonoBehaviour {
    public Button Button_Load;

    public InputField IF_Path;
    public InputField IF_Pattern;
    // Use this for initialization
    void Start() {
        // Clicking the load button runs LoadSke; the listener is added once, at start.
        Button_Load.onClick.AddListener(LoadSke);
    }

    // Update is called once per frame
    void Update() {

    }

    public void LoadSke() {

    }
}
