// Stand-in for Unity's built-in components and assets (Camera, Animator, AudioSource, AudioMixer, particles, colliders, renderers, Canvas, CanvasGroup, Grid, Sprite, textures, clips); they keep their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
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

    public class GridLayout : Behaviour
    {
    }

    public sealed class Grid : GridLayout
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
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local,
        Shape,
    }

    public enum ParticleSystemRenderSpace
    {
        View,
        World,
        Local,
        Facing,
        Velocity,
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        [field: SerializeField] public ParticleSystemScalingMode scalingMode { get; set; } = ParticleSystemScalingMode.Local;

        public void Play(bool withChildren = true) => SetPlaying(true, withChildren);
        public void Stop(bool withChildren = true) => SetPlaying(false, withChildren);

        private void SetPlaying(bool playing, bool withChildren)
        {
            foreach (var system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                system.isPlaying = playing;
            }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        [field: SerializeField] public ParticleSystemRenderSpace alignment { get; set; } = ParticleSystemRenderSpace.View;
    }

    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand,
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

    // Keeps parameter values by hash (a trigger is a bool that stays set until reset) and IK goals.
    public class Animator : Behaviour
    {
        [SerializeField] private AnimationClip _currentClip;
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<AvatarIKGoal, (Vector3 Position, Quaternion Rotation, float PositionWeight, float RotationWeight)> _ik =
            new Dictionary<AvatarIKGoal, (Vector3, Quaternion, float, float)>();

        // Unity's hash is the CRC-32 of the name.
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

        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(int id) => _bools.TryGetValue(id, out var v) && v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetFloat(int id, float value) => _floats[id] = value;
        public float GetFloat(int id) => _floats.TryGetValue(id, out var v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetTrigger(int id) => _bools[id] = true;
        public void ResetTrigger(int id) => _bools[id] = false;

        // Stand-in only: the clip the current state plays (default: "Default", 1 second).
        public void SetCurrentClip(string name, float length) => _currentClip = new AnimationClip { name = name, length = length };

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (layerIndex != 0)
            {
                return Array.Empty<AnimatorClipInfo>();
            }

            _currentClip ??= new AnimationClip { name = "Default", length = 1f };
            return new[] { new AnimatorClipInfo(_currentClip, 1f) };
        }

        private (Vector3 Position, Quaternion Rotation, float PositionWeight, float RotationWeight) Ik(AvatarIKGoal goal) =>
            _ik.TryGetValue(goal, out var v) ? v : (Vector3.zero, Quaternion.identity, 0f, 0f);

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => _ik[goal] = Ik(goal) with { Position = goalPosition };
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => _ik[goal] = Ik(goal) with { Rotation = goalRotation };
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => _ik[goal] = Ik(goal) with { PositionWeight = value };
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => _ik[goal] = Ik(goal) with { RotationWeight = value };
        public Vector3 GetIKPosition(AvatarIKGoal goal) => Ik(goal).Position;
        public Quaternion GetIKRotation(AvatarIKGoal goal) => Ik(goal).Rotation;
        public float GetIKPositionWeight(AvatarIKGoal goal) => Ik(goal).PositionWeight;
        public float GetIKRotationWeight(AvatarIKGoal goal) => Ik(goal).RotationWeight;
    }

    public class AudioBehaviour : Behaviour
    {
    }

    // Keeps what was played: isPlaying until Stop or the clip's length has passed (game time), plus stand-in counters.
    public sealed class AudioSource : AudioBehaviour
    {
        private readonly List<AudioClip> _oneShots = new List<AudioClip>();
        private bool _playing;
        private double _startedAt;

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public bool loop { get; set; }
        public bool isPlaying => _playing && clip != null && (loop || clip.length <= 0f || Time.Now < _startedAt + clip.length);

        // Stand-in only: how many times Play was called, and every clip given to PlayOneShot.
        public int playCount { get; private set; }
        public IReadOnlyList<AudioClip> playedOneShots => _oneShots;

        public void Play()
        {
            playCount++;
            _playing = true;
            _startedAt = Time.Now;
        }

        public void Stop() => _playing = false;

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }

            _oneShots.Add(clip);
        }
    }

    public sealed class AudioClip : Object
    {
        // Settable in the stand-in (there is no audio data to measure).
        public float length { get; set; }
    }

    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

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
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }
}
