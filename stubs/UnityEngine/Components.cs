// Stand-in for Unity's built-in components and assets (Camera, Animator, AudioSource, AudioMixer, particles, colliders, renderers, Canvas, CanvasGroup, Grid, Sprite, textures, clips); nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// Both sizes come from the whole screen, so the camera's viewport rect is not applied as
        /// it is through Unity's pixelRect.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main => Engine.SceneObjects()
            .Where(g => g.CompareTag("MainCamera") && g.activeInHierarchy)
            .Select(g => g._components.OfType<Camera>().FirstOrDefault(c => c.enabled))
            .FirstOrDefault(c => c != null);

        // Perspective projection with a vertical field of view; z is the depth along the camera's forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var f = 1f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var depth = MathF.Abs(v.z) < 1E-6f ? 0f : v.z;
            var nx = depth == 0f ? 0f : v.x * f / (aspect * depth);
            var ny = depth == 0f ? 0f : v.y * f / depth;
            return new Vector3((nx + 1f) / 2f * pixelWidth, (ny + 1f) / 2f * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var f = 1f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var nx = 2f * position.x / pixelWidth - 1f;
            var ny = 2f * position.y / pixelHeight - 1f;
            var v = new Vector3(nx * aspect * position.z / f, ny * position.z / f, position.z);
            return transform.position + transform.rotation * v;
        }
    }

    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;

        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        [field: SerializeField] public bool interactable { get; set; } = true;
        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
        [field: SerializeField] public bool ignoreParentGroups { get; set; }
    }

    public sealed class Grid : Behaviour
    {
        [field: SerializeField] public Vector3 cellSize { get; set; } = Vector3.one;
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
    }

    public class Renderer : Component
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy,
    }

    public enum ParticleSystemRenderSpace
    {
        Local,
    }

    public sealed class ParticleSystem : Component
    {
        [field: SerializeField] public ParticleSystemScalingMode scalingMode { get; set; }

        public void Play()
        {
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [field: SerializeField] public ParticleSystemRenderSpace alignment { get; set; }
    }

    public enum AvatarIKGoal
    {
        LeftHand,
    }

    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip, float weight)
        {
            this.clip = clip;
            this.weight = weight;
        }

        public AnimationClip clip { get; }
        public float weight { get; }
    }

    // Parameters and IK goals are taken and dropped (nothing reads them back); only the current clip is kept.
    public class Animator : Behaviour
    {
        [SerializeField] private AnimationClip _currentClip;

        // A fixed number for each parameter name: the CRC-32 of its UTF-8 bytes.
        public static int StringToHash(string name)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }

            return unchecked((int)~crc);
        }

        public void SetBool(int id, bool value)
        {
        }

        public void SetFloat(int id, float value)
        {
        }

        public void SetTrigger(int id)
        {
        }

        // Stand-in only: the clip the current state plays (default: "Default", 1 second).
        public void SetCurrentClip(string name, float length) => _currentClip = new AnimationClip { name = name, length = length };

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            // Only layer 0 has a clip here, while Unity reports the clips playing on whichever
            // layer is asked.
            if (layerIndex != 0)
            {
                return Array.Empty<AnimatorClipInfo>();
            }

            // With no clip set, a one-second clip named Default is made, where Unity gives an
            // empty array for a state with no clip.
            _currentClip ??= new AnimationClip { name = "Default", length = 1f };
            return new[] { new AnimatorClipInfo(_currentClip, 1f) };
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
        {
        }

        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation)
        {
        }

        public void SetIKPositionWeight(AvatarIKGoal goal, float value)
        {
        }

        public void SetIKRotationWeight(AvatarIKGoal goal, float value)
        {
        }
    }

    // Nothing is heard, so playing does nothing.
    public sealed class AudioSource : Behaviour
    {
        public void Play()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public sealed class Texture2D : Object
    {
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is dropped, while Unity's Sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
}

namespace UnityEngine.Audio
{
    // Keeps exposed parameter values; a ScriptableObject here so the host can make one with CreateInstance.
    public class AudioMixer : ScriptableObject
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            // Any name is stored and true is returned, unlike Unity, which returns false for a
            // parameter the mixer does not expose.
            _values[name] = value;
            return true;
        }

        /// <summary>
        /// This is false until SetFloat has stored the name, where Unity reads the current value of
        /// any exposed parameter.
        /// </summary>
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
