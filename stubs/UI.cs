// Stand-in for Unity's UI package (UnityEngine.UI): Graphic, Image, Slider and Toggle as plain data
// components; Slider and Toggle fire onValueChanged when their value changes.
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    /// <summary>
    /// Has no wholeNumbers option, and changing minValue or maxValue here does not re-clamp the
    /// current value as Unity's Slider does.
    /// </summary>
    public class Slider : MonoBehaviour
    {
        public float minValue = 0f;
        public float maxValue = 1f;
        [SerializeField] private float m_Value;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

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

    public class Toggle : MonoBehaviour
    {
        [SerializeField] private bool m_IsOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (value == m_IsOn) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
