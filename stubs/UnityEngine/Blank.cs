// Stand-in for the engine's rendering, audio, light, particle and animation objects: blank objects
// that keep what the game sets on them and draw or play nothing; an animation only times its clip
// and sends the clip's events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }
    public class Texture : Object { public int width, height; }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { }
    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; }
        public void CopyPropertiesFromMaterial(Material m) { color = m.color; mainTexture = m.mainTexture; }
        public void SetFloat(string name, float value) { }
        public void SetVector(string name, Vector4 value) { }
        public void SetColor(string name, Color value) { }
        public void SetTexture(string name, Texture value) { }
    }
    public class Renderer : Component
    {
        Material[] mats = { new Material((Shader)null) };
        bool instanced;
        public bool enabled = true;
        public Material material { get { return materials[0]; } set { mats[0] = value; } }
        public Material sharedMaterial { get { return mats[0]; } set { mats[0] = value; } }
        // As in Unity, the first read of material(s) gives this renderer copies of its own.
        public Material[] materials
        {
            get
            {
                if (!instanced) { mats = Array.ConvertAll(mats, m => m == null ? null : new Material(m)); instanced = true; }
                return mats;
            }
            set { mats = value; }
        }
        public Material[] sharedMaterials { get { return mats; } set { mats = value; } }
    }
    public class MeshRenderer : Renderer { }
    public class AudioClip : Object { }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, mute, playOnAwake;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Play(ulong delay) { Play(); }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volume) { }
    }
    public class Light : Behaviour { public Color color; public float intensity = 1; }
    public class ParticleEmitter : Component { public bool emit; public void Emit() { } public void ClearParticles() { } }
    /// <summary>
    /// Plays its one clip for the clip's length and sends the clip's events to the object's scripts
    /// as their times pass, as Unity does; the clip starts on activation when playAutomatically.
    /// </summary>
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        float time = -1;
        public bool isPlaying { get { return time >= 0; } }
        public bool Play() { time = clip == null ? -1 : 0; return isPlaying; }
        public bool Play(string name) { return Play(); }
        public void Stop() { time = -1; }
        void OnEnable() { if (playAutomatically) Play(); }
        internal void Step(float dt)
        {
            if (time < 0) return;
            float from = time;
            time += dt;
            foreach (var e in clip.events)
                if (isPlaying && e.time >= from && e.time < time) gameObject.SendMessage(e.functionName);
            if (time >= clip.length) time = -1;
        }
    }
    public class AnimationClip : Object { public float length; public AnimationEvent[] events = new AnimationEvent[0]; }
    public class AnimationEvent { public float time; public string functionName; }
    public class LODGroup : Component { }
    public static class AudioListener
    {
        public static bool pause;
        public static float volume = 1;
    }
    /// <summary>The immediate-mode GUI: nothing is drawn and no button is pressed.</summary>
    public static class GUI
    {
        public static string TextArea(Rect r, string text) { return text; }
        public static bool Button(Rect r, string text) { return false; }
    }
    public static class Gizmos
    {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
    }
}
namespace UnityEngine.Rendering
{
    // IGrid.cs imports this namespace; a namespace needs a type to exist for another assembly.
    public enum ShadowCastingMode { Off, On }
}
