using UnityEngine;
using UnityEngine.UI;

public class LightController : MonoBehaviour
{
    public Slider Slider_Light;

    // Use this for initialization
    void Start()
    {
        Slider_Light.value = 45.0f;
    }

    // Update is called once per frame
    void Update()
    {
        Quaternion target = Quaternion.Euler(0, 0, Slider_Light.value);
        transform.rotation = Quaternion.Lerp(transform.rotation, target, Time.deltaTime * 10);
    }
}
