// Stand-in for Unity's UnityEngine.UI widgets: values and listeners only, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Sprite : Object { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string text_ = "";
        public string text { get { return text_; } set { text_ = value ?? ""; } }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    // The host clicks a button by calling button.onClick.Invoke().
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    // Setters notify onValueChanged only when the stored value actually changes.
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool isOn_ = true;
        public bool isOn
        {
            get { return isOn_; }
            set { if (isOn_ == value) return; isOn_ = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float min_ = 0f, max_ = 1f, value_;
        // Changing the range re-applies the current value (notifying if it moves).
        public float minValue { get { return min_; } set { min_ = value; Set(value_); } }
        public float maxValue { get { return max_; } set { max_ = value; Set(value_); } }
        public float value { get { return value_; } set { Set(value); } }
        void Set(float v)
        {
            float lo = Math.Min(min_, max_), hi = Math.Max(min_, max_);
            v = Math.Max(lo, Math.Min(hi, v));
            if (v == value_) return;
            value_ = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        float value_, size_ = 0.2f;
        int steps_;
        public float size { get { return size_; } set { size_ = Math.Max(0f, Math.Min(1f, value)); } }
        // With more than one step, value snaps to the nearest of k/(numberOfSteps-1).
        public int numberOfSteps { get { return steps_; } set { steps_ = value; Set(value_); } }
        public float value { get { return value_; } set { Set(value); } }
        void Set(float v)
        {
            v = Math.Max(0f, Math.Min(1f, v));
            if (steps_ > 1) v = (float)(Math.Round(v * (steps_ - 1)) / (steps_ - 1));
            if (v == value_) return;
            value_ = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public Text captionText;
        List<OptionData> options_ = new List<OptionData>();
        /// <summary>
        /// Setting options here neither re-clamps value nor updates captionText. Unity's Dropdown,
        /// by contrast, refreshes the shown caption when its options are set.
        /// </summary>
        public List<OptionData> options { get { return options_; } set { options_ = value ?? new List<OptionData>(); } }
        int value_;
        // Clamped to [0, options.Count-1] when there are options; the caption shows the chosen option.
        public int value
        {
            get { return value_; }
            set
            {
                int v = options_.Count > 0 ? Math.Max(0, Math.Min(options_.Count - 1, value)) : value;
                if (v == value_) return;
                value_ = v;
                if (captionText != null && v >= 0 && v < options_.Count) captionText.text = options_[v].text;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        // Not raised by the text setter; the host invokes it when editing ends.
        public SubmitEvent onEndEdit = new SubmitEvent();
        string text_ = "";
        public string text
        {
            get { return text_; }
            set { string v = value ?? ""; if (v == text_) return; text_ = v; onValueChanged.Invoke(v); }
        }
    }
}
