// Stand-in for Unity's UnityEngine.UI Image, Text and Button (the engine is not rebuilt): records of what the scripts set.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        private float fill = 1f;

        public Color color = new Color(1f, 1f, 1f, 1f);
        public Sprite sprite;

        public float fillAmount
        {
            get { return fill; }
            set { fill = Math.Max(0f, Math.Min(1f, value)); }
        }
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
