// Stand-in for the Unity engine's renderer-side, audio and UI types (UnityEngine,
// UnityEngine.UI, UnityEngine.Events): they hold their values and draw or play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Vector2 mainTextureOffset;

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTextureOffset = source.mainTextureOffset;
        }
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        [SerializeField] private Material _material;
        [NonSerialized] private bool _instanced;

        /// <summary>
        /// The first read makes this renderer's own copy of its material.
        /// </summary>
        public Material material
        {
            get
            {
                // The copy keeps the source's name, while Unity adds " (Instance)" to it.
                if (!_instanced && _material != null) _material = new Material(_material);
                _instanced = true;
                return _material;
            }
            set
            {
                _material = value;
                _instanced = true;
            }
        }

        public Material sharedMaterial { get { return _material; } set { _material = value; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class LineRenderer : Renderer
    {
        public float widthMultiplier = 1f;
        [SerializeField] private Vector3[] _positions = new Vector3[2];

        public int positionCount
        {
            get { return _positions.Length; }
            set { Array.Resize(ref _positions, value); }
        }

        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
        public Vector3 GetPosition(int index) { return _positions[index]; }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Clear() { }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();

        /// <summary>
        /// A stable hash of the name; an empty name hashes to 0.
        /// </summary>
        public static int StringToHash(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            uint hash = 2166136261;
            foreach (char c in name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        public void SetBool(int id, bool value) { _bools[id] = value; }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, while Unity's turns false once a clip that does not
        /// loop has finished.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }

        public void Invoke()
        {
            foreach (var call in _listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Outline : Behaviour
    {
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        /// <summary>
        /// Listeners added at run time are the instance's own; a clone starts with none.
        /// </summary>
        [NonSerialized] public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
