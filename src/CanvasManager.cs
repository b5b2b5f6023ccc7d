/*
 * Wires four UI buttons to panel toggles on the canvas this component sits on. The email button
 * flips Function_Email between shown and hidden. The three lite buttons all call Action_Lite,
 * which walks m_liteLevel through a fixed three-step cycle. At each step it shows just one of the
 * three buttons, so whichever button is visible advances the cycle. It also switches named child
 * panels on or off by looking them up under this object's transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasManager : MonoBehaviour
{
    /// <summary>
    /// Start subscribes to this button without a null check, so it must be assigned in the
    /// Inspector or Start throws.
    /// </summary>
    public Button Button_Email;
    public GameObject Function_Email;

    /// <summary>
    /// Lite0 is the state with the panels shown, Lite1 leaves only PlayGroup visible among the
    /// listed panels, and Lite2 hides all of them.
    /// </summary>
    enum LiteLevel
    {
        Lite0,
        Lite1,
        Lite2
    }
    public Button Button_Lite;
    public Button Button_Lite2;
    public Button Button_LiteStop;

    /// <summary>
    /// The three lite buttons are shown and hidden only inside Action_Lite, so their visibility
    /// before the first press comes from the scene.
    /// </summary>
    private LiteLevel m_liteLevel = LiteLevel.Lite0;

    // Start is called before the first frame update
    void Start()
    {
        Button_Email.onClick.AddListener(Action_ControlEmail);
        Button_Lite.onClick.AddListener(Action_Lite);
        Button_Lite2.onClick.AddListener(Action_Lite);
        Button_LiteStop.onClick.AddListener(Action_Lite);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    void Action_ControlEmail()
    {
        if (Function_Email.active)
        {
            Function_Email.SetActive(false);            
        }
        else
        {
            Function_Email.SetActive(true);
        }
    }

    /// <summary>
    /// Each case sets the button trio, then the panels, then stores the next level. For example,
    /// three presses from Lite0 go to Lite1 (PlayGroup only), then Lite2 (all hidden), then Lite0
    /// (panels shown again).
    /// </summary>
    void Action_Lite()
    {
        switch (m_liteLevel)
        {
            case LiteLevel.Lite0:
                Button_Lite.gameObject.SetActive(false);
                Button_Lite2.gameObject.SetActive(true);
                Button_LiteStop.gameObject.SetActive(false);

                // Transform.Find with a plain name searches direct children only, so each panel
                // must be an immediate child of this object. A missing one makes Find return null,
                // and the .gameObject access throws, leaving the later panels and m_liteLevel
                // unchanged.
                gameObject.transform.Find("Function_Data").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Render").gameObject.SetActive(false);
                gameObject.transform.Find("PlayGroup").gameObject.SetActive(true);
                gameObject.transform.Find("Function_Contact").gameObject.SetActive(false);
                gameObject.transform.Find("Function_ObjectMatcher").gameObject.SetActive(false);
                gameObject.transform.Find("Function_SkeletonEditor").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Meshlab").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Record").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Command").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Email").gameObject.SetActive(false);
                m_liteLevel = LiteLevel.Lite1;
                break;
            case LiteLevel.Lite1:
                Button_Lite.gameObject.SetActive(false);
                Button_Lite2.gameObject.SetActive(false);
                Button_LiteStop.gameObject.SetActive(true);

                gameObject.transform.Find("Function_Data").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Render").gameObject.SetActive(false);
                gameObject.transform.Find("PlayGroup").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Contact").gameObject.SetActive(false);
                gameObject.transform.Find("Function_ObjectMatcher").gameObject.SetActive(false);
                gameObject.transform.Find("Function_SkeletonEditor").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Meshlab").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Record").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Command").gameObject.SetActive(false);
                gameObject.transform.Find("Function_Email").gameObject.SetActive(false);
                m_liteLevel = LiteLevel.Lite2;
                break;
            case LiteLevel.Lite2:
                Button_Lite.gameObject.SetActive(true);
                Button_Lite2.gameObject.SetActive(false);
                Button_LiteStop.gameObject.SetActive(false);

                // Function_Email is not in this list, so after the cycle it stays hidden until the
                // email button toggles it.
                gameObject.transform.Find("Function_Data").gameObject.SetActive(true);
                gameObject.transform.Find("Function_Render").gameObject.SetActive(true);
                gameObject.transform.Find("PlayGroup").gameObject.SetActive(true);
                gameObject.transform.Find("Function_Contact").gameObject.SetActive(true);
                gameObject.transform.Find("Function_ObjectMatcher").gameObject.SetActive(true);
                gameObject.transform.Find("Function_SkeletonEditor").gameObject.SetActive(true);
                gameObject.transform.Find("Function_Meshlab").gameObject.SetActive(true);
                gameObject.transform.Find("Function_Record").gameObject.SetActive(true);
                gameObject.transform.Find("Function_Command").gameObject.SetActive(true);
                m_liteLevel = LiteLevel.Lite0;
                break;
            default:
                break;
        }
    }
}
