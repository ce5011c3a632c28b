// Stand-in for part of the Unity engine (audio, rendering data, camera, particles, image effects),
// written for this project from what its scripts call. It is not the engine's code: there is no sound
// device and nothing is drawn; these types only hold and advance the state the scripts read.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    using UnityEngine.Audio;

    public sealed class AudioClip : Object
    {
        int mSamples, mFrequency;

        public float length { get { return mFrequency > 0 ? (float)mSamples / mFrequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, mSamples = lengthSamples, mFrequency = frequency };
        }
    }

    // Play starts the source; its time runs with the frames (scaled time times pitch) until the clip
    // ends, or wraps if it loops. A disabled source does not play, and disabling one stops it.
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip mClip;
        [SerializeField] AudioMixerGroup mOutput;
        [SerializeField] bool mPlayOnAwake = true;
        [SerializeField] bool mLoop;
        [SerializeField] float mDopplerLevel = 1f;
        [SerializeField] float mSpatialBlend;
        [SerializeField] float mPitch = 1f;
        bool mPlaying;
        float mTime;

        public AudioClip clip { get { return mClip; } set { mClip = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return mOutput; } set { mOutput = value; } }
        public bool playOnAwake { get { return mPlayOnAwake; } set { mPlayOnAwake = value; } }
        public bool loop { get { return mLoop; } set { mLoop = value; } }
        public float dopplerLevel { get { return mDopplerLevel; } set { mDopplerLevel = value; } }
        public float spatialBlend { get { return mSpatialBlend; } set { mSpatialBlend = value; } }
        public float pitch { get { return mPitch; } set { mPitch = value; } }
        public float time { get { return mTime; } set { mTime = value < 0f ? 0f : value; } }
        public bool isPlaying { get { return mPlaying; } }

        public void Play()
        {
            if (mClip == null || !isActiveAndEnabled) return;
            mPlaying = true;
            mTime = 0f;
        }

        void Stop() { mPlaying = false; mTime = 0f; }

        void OnEnable() { if (mPlayOnAwake && mClip != null) Play(); }
        void OnDisable() { Stop(); }

        void Update()
        {
            if (!mPlaying) return;
            if (mClip == null) { Stop(); return; }
            mTime += Time.deltaTime * mPitch;
            float length = mClip.length;
            if (mTime < length) return;
            if (mLoop && length > 0f) mTime %= length;
            else Stop();
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        Rect mRect;
        Texture2D mTexture;
        float mPixelsPerUnit = 100f;

        public Rect rect { get { return mRect; } }
        public Texture2D texture { get { return mTexture; } }
        public float pixelsPerUnit { get { return mPixelsPerUnit; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { mTexture = texture, mRect = rect, mPixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f };
        }
    }

    // Properties are kept by name; "_Color" and "_MainTex" are there from the start, as in a plain
    // sprite or unlit shader.
    public class Material : Object
    {
        readonly Dictionary<string, Color> mColors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> mVectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();

        public Material() { mColors["_Color"] = Color.white; mTextures["_MainTex"] = null; }
        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source.mColors) mColors[kv.Key] = kv.Value;
            foreach (var kv in source.mVectors) mVectors[kv.Key] = kv.Value;
            foreach (var kv in source.mTextures) mTextures[kv.Key] = kv.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public bool HasProperty(string name)
        {
            return mColors.ContainsKey(name) || mVectors.ContainsKey(name) || mTextures.ContainsKey(name);
        }
        public void SetColor(string name, Color value) { mColors[name] = value; }
        public Color GetColor(string name) { return mColors.TryGetValue(name, out var c) ? c : new Color(0f, 0f, 0f, 0f); }
        public void SetVector(string name, Vector4 value) { mVectors[name] = value; }
        public Vector4 GetVector(string name) { return mVectors.TryGetValue(name, out var v) ? v : new Vector4(0f, 0f, 0f, 0f); }
        public void SetTexture(string name, Texture value) { mTextures[name] = value; }
        public Texture GetTexture(string name) { return mTextures.TryGetValue(name, out var t) ? t : null; }
    }

    // material gives the renderer its own copy of the shared material on first read, and from then
    // on shares that copy; an Instantiate copy starts from the same shared material and makes its own.
    public class Renderer : Component
    {
        [SerializeField] bool mEnabled = true;
        [SerializeField] Material mSharedMaterial;
        Material mOwnMaterial;

        public bool enabled { get { return mEnabled; } set { mEnabled = value; } }

        public Material material
        {
            get
            {
                if (mOwnMaterial == null || !ReferenceEquals(mOwnMaterial, mSharedMaterial))
                {
                    mOwnMaterial = mSharedMaterial != null ? new Material(mSharedMaterial) : new Material();
                    mOwnMaterial.name = (mSharedMaterial != null ? mSharedMaterial.name : "Default-Material") + " (Instance)";
                    mSharedMaterial = mOwnMaterial;
                }
                return mOwnMaterial;
            }
            set { mSharedMaterial = value; mOwnMaterial = value; }
        }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite mSprite;
        [SerializeField] Color mColor = Color.white;

        public Sprite sprite { get { return mSprite; } set { mSprite = value; } }
        public Color color { get { return mColor; } set { mColor = value; } }

        // The sprite's size in world units (pixels / pixelsPerUnit) times the scale, centred on the
        // object's position.
        public override Bounds bounds
        {
            get
            {
                if (mSprite == null) return base.bounds;
                var s = transform.lossyScale;
                var r = mSprite.rect;
                float ppu = mSprite.pixelsPerUnit;
                var size = new Vector3(System.Math.Abs(r.width / ppu * s.x), System.Math.Abs(r.height / ppu * s.y), 0f);
                return new Bounds(transform.position, size);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] mPositions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= mPositions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds: " + index);
                return;
            }
            mPositions[index] = position;
        }

        public Vector3 GetPosition(int index) { return mPositions[index]; }
    }

    public class Camera : Behaviour
    {
        [SerializeField] float mFieldOfView = 60f;
        [SerializeField] float mAspect = 16f / 9f;

        public float fieldOfView { get { return mFieldOfView; } set { mFieldOfView = value; } }
        public float aspect { get { return mAspect; } set { mAspect = value; } }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] float mStartLifetime = 5f;
        public float startLifetime { get { return mStartLifetime; } set { mStartLifetime = value; } }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    // An image effect: only switched on and off.
    public class Grayscale : UnityEngine.MonoBehaviour { }
}
