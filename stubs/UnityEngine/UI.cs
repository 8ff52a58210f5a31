// Stand-in for the Unity engine (not Unity): the UI components that the scripts fill and the host clicks.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only normalColor is held; Unity's ColorBlock also has highlighted, pressed, selected and
    /// disabled colors, a colorMultiplier and a fadeDuration.
    /// </summary>
    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;

        public float minValue;
        public float maxValue = 1f;

        public SliderEvent onValueChanged { get; } = new SliderEvent();

        // Setting the value raises onValueChanged when it changes.
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
