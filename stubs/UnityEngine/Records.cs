// Stand-in for Unity's Animator, ParticleSystem, SkinnedMeshRenderer, LineRenderer, CanvasGroup, Sprite, GUI and GUILayer
// (the engine is not rebuilt): plain records of what the scripts ask the renderer to do, for the host to read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Every trigger set, in order.
        public List<string> Triggers { get; } = new List<string>();

        public void SetTrigger(string name)
        {
            Triggers.Add(name);
        }
    }

    public class ParticleSystem : Component
    {
        public float startSize = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Clear()
        {
        }
    }

    public class SkinnedMeshRenderer : Component
    {
        private readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public float GetBlendShapeWeight(int index)
        {
            float weight;
            weights.TryGetValue(index, out weight);
            return weight;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            weights[index] = value;
        }
    }

    public class LineRenderer : Component
    {
        private readonly Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public class CanvasGroup : Behaviour
    {
        private float a = 1f;

        public bool blocksRaycasts = true;

        public float alpha
        {
            get { return a; }
            set { a = Math.Max(0f, Math.Min(1f, value)); }
        }
    }

    public class Sprite : Object
    {
    }

    public static class GUI
    {
        // The text of the last GUI.TextArea drawn (the host may clear it).
        public static string LastTextArea;

        public static string TextArea(Rect position, string text)
        {
            LastTextArea = text;
            return text;
        }
    }

    public class GUILayer : Behaviour
    {
    }
}
