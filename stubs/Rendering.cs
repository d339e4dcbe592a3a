// Stand-in for Unity's 2D rendering (UnityEngine Renderer/SpriteRenderer/Sprite/Animator/ParticleSystem/
// Gizmos and URP's Light2D): nothing is drawn; components keep their data, Animator records triggers.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    public class Renderer : Behaviour { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Animator : Behaviour
    {
        public List<string> triggers { get; } = new List<string>();
        public void SetTrigger(string name) => triggers.Add(name);
    }

    /// <summary>
    /// isPlaying stays true once Play is called. Unity's turns false when the system is stopped or
    /// a non-looping one finishes.
    /// </summary>
    public class ParticleSystem : Component
    {
        private bool playing;
        public bool isPlaying => playing;
        public void Play() => playing = true;
    }

    public static class Gizmos
    {
        public static Color color = new Color(1f, 1f, 1f, 1f);
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public float intensity = 1f;
    }
}
