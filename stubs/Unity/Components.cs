// Stand-in for Unity's renderers, lights, cameras and Animator: they keep the values the scripts and the host set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public bool Intersects(Bounds b) => min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
        /// <summary>World bounds of a local box under a transform.</summary>
        internal static Bounds Transformed(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            Vector3 e = Vector3.Scale(localSize * 0.5f, t.lossyScale);
            Quaternion r = t.rotation;
            Vector3 ax = r * new Vector3(e.x, 0, 0), ay = r * new Vector3(0, e.y, 0), az = r * new Vector3(0, 0, e.z);
            var ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(t.TransformPoint(localCenter), ext * 2f);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public Material[] sharedMaterials = new Material[0];
        /// <summary>The mesh's box in local space; set by the host where the scripts read a size.</summary>
        public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
        public Bounds bounds => Bounds.Transformed(transform, localBounds.center, localBounds.size);
        /// <summary>
        /// Unity's materials and material getters hand back per-renderer instanced copies. Here
        /// materials returns the same array as sharedMaterials, and material and sharedMaterial are
        /// one field kept apart from that array.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public Material sharedMaterial { get => material; set => material = value; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform rootBone;
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
    }
    public class MeshFilter : Component { public Mesh mesh; public Mesh sharedMesh; }

    public enum LightType { Spot, Directional, Point }
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float farClipPlane = 1000f;
        public float[] layerCullDistances = new float[32];
        public int cullingMask = -1;
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public int scaledPixelWidth => Screen.width;
        public int scaledPixelHeight => Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        /// <summary>A ray from the camera through a screen point (pixels, origin bottom left), with its vertical field of view.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)scaledPixelWidth / scaledPixelHeight;
            float nx = (pos.x / scaledPixelWidth * 2f - 1f) * h * aspect, ny = (pos.y / scaledPixelHeight * 2f - 1f) * h;
            // The ray starts at the camera's position, where Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * new Vector3(nx, ny, 1f));
        }
    }

    #region Animation
    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public int intParameter;
        public float floatParameter;
        public string stringParameter;
    }
    public class AnimationClip : Object
    {
        public float length = 1f;
        readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
        public AnimationEvent[] events => m_events.ToArray();
        public void AddEvent(AnimationEvent e) => m_events.Add(e);
    }
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;
        public float normalizedTime;
        public float length;
        public bool IsName(string name) => m_name == name;
        /// <summary>
        /// Unity derives these hashes with Animator.StringToHash, and the full path includes the
        /// layer name. Here both come from string.GetHashCode of the state name, so they equal each
        /// other and match no Unity hash.
        /// </summary>
        public int fullPathHash => m_name?.GetHashCode() ?? 0;
        public int shortNameHash => fullPathHash;
    }

    /// <summary>Keeps its parameters and a current state per layer, which the host may set; no clips play.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
        readonly Dictionary<int, AnimatorStateInfo> m_states = new Dictionary<int, AnimatorStateInfo>();
        readonly Dictionary<int, float> m_weights = new Dictionary<int, float>();
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;
        /// <summary>Triggers set since the host last read them.</summary>
        public readonly List<string> firedTriggers = new List<string>();

        public void SetBool(string name, bool value) => m_parameters[name] = value;
        public bool GetBool(string name) => m_parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => m_parameters[name] = value;
        public int GetInteger(string name) => m_parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => m_parameters[name] = value;
        public float GetFloat(string name) => m_parameters.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void SetTrigger(string name) { m_parameters[name] = true; firedTriggers.Add(name); }
        public void ResetTrigger(string name) => m_parameters[name] = false;
        public void SetLayerWeight(int layer, float weight) => m_weights[layer] = weight;
        public float GetLayerWeight(int layer) => m_weights.TryGetValue(layer, out var w) ? w : layer == 0 ? 1 : 0;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => m_states.TryGetValue(layer, out var s) ? s : default;
        /// <summary>Host: the state a layer is in.</summary>
        public void SetState(int layer, string name, float normalizedTime = 0f, float length = 1f) =>
            m_states[layer] = new AnimatorStateInfo { m_name = name, normalizedTime = normalizedTime, length = length };
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
    #endregion
}
