using UnityEngine;

/// <summary>
/// An empty component with no behaviour; adding it to an object changes nothing.
/// </summary>
public class UI_Dailog : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
