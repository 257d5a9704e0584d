// Stand-in for the Unity packages that are a camera rig, a video decoder, a navigation mesh and an audio mixer:
// Cinemachine cameras keep the values the scripts set, VideoPlayer plays for the clip length the host gives,
// NavMesh treats the ground as walkable everywhere and NavMeshAgent walks straight to its destination.
using System;
using System.Linq;

namespace Cinemachine
{
    using UnityEngine;

    [Serializable]
    public struct LensSettings { public float FieldOfView; }
    [Serializable]
    public struct AxisState { public float Value; public float m_MaxSpeed; }

    public class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public Transform Follow;
        public Transform LookAt;
        public int Priority = 10;
    }
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60 };
    }
    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 40 };
        public AxisState m_XAxis = new AxisState { m_MaxSpeed = 300 };
        public AxisState m_YAxis = new AxisState { m_MaxSpeed = 2 };
    }
}

namespace UnityEngine.Video
{
    /// <summary>Prepares at once; plays for the clip length the host gives (seconds), then stops.</summary>
    public class VideoPlayer : Behaviour
    {
        public double clipLength = 1;
        public double time { get; private set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public void Prepare() => isPrepared = true;
        public void Play() { isPrepared = true; isPlaying = true; time = 0; }
        public void Stop() { isPlaying = false; time = 0; }
        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time >= clipLength) isPlaying = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public bool hit;
        public float distance;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>The ground is walkable everywhere: the point itself is on the mesh.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }
    }

    /// <summary>Walks straight to its destination at its speed, each frame before the scripts' Update.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public bool isStopped;
        Vector3? m_destination;
        public Vector3 velocity { get; set; }
        public bool hasPath => m_destination.HasValue;
        public Vector3 destination { get => m_destination ?? transform.position; set => SetDestination(value); }
        public float remainingDistance => m_destination.HasValue ? Vector3.Distance(Flat(transform.position), Flat(m_destination.Value)) : 0;
        public bool SetDestination(Vector3 target) { m_destination = target; return true; }
        public void ResetPath() { m_destination = null; velocity = Vector3.zero; }
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

        internal void Step(float dt)
        {
            if (!m_destination.HasValue || isStopped) { velocity = Vector3.zero; return; }
            Vector3 to = Flat(m_destination.Value) - Flat(transform.position);
            float dist = to.magnitude;
            if (dist <= Math.Max(stoppingDistance, 1e-3f)) { velocity = Vector3.zero; return; }
            float step = Math.Min(speed * dt, dist);
            velocity = to / dist * speed;
            transform.position += to / dist * step;
            transform.rotation = Quaternion.LookRotation(to);
        }
        internal static void StepAll(float dt)
        {
            foreach (var a in Object.FindObjectsOfType<NavMeshAgent>().Where(a => a.enabled)) a.Step(dt);
        }
    }
}
