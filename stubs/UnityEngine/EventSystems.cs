// Stand-in for Unity's UnityEngine.EventSystems: only the current selection, set by the host.
namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        static EventSystem current_;
        // Never null: a plain EventSystem is created on first use.
        public static EventSystem current
        {
            get { return current_ ?? (current_ = new EventSystem()); }
            set { current_ = value; }
        }
        // The host sets this to the InputField's GameObject while the user types into it.
        public GameObject currentSelectedGameObject { get; set; }
    }
}
