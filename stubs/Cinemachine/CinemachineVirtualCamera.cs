// Stands in for Cinemachine (virtual camera, lens, composer): a virtual camera holds the pose
// and lens that the brain copies to the real camera; its composer aims it at the LookAt target.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineComposer : CinemachineComponentBase
    {
        /// <summary>Added to the LookAt target's position, in the target's local frame.</summary>
        public Vector3 m_TrackedObjectOffset = Vector3.zero;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        static int enableCounter;

        public Transform m_LookAt;
        public Transform m_Follow;
        public int m_Priority = 10;
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60f };
        internal int enableOrder;

        public Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }
        public Transform Follow { get { return m_Follow; } set { m_Follow = value; } }
        public int Priority { get { return m_Priority; } set { m_Priority = value; } }

        /// <summary>The pipeline component of type T: here one on the same object, or null.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return GetComponent<T>();
        }

        void OnEnable()
        {
            enableOrder = ++enableCounter;
        }
    }
}
