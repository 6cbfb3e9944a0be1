// Stands in for Cinemachine (virtual camera, lens, composer): a virtual camera holds the pose
// and lens that the brain copies to the real camera; its composer aims it at the LookAt target.
using System;
using UnityEngine;

namespace Cinemachine;

[Serializable]
public struct LensSettings
{
    public float FieldOfView;
}

public class CinemachineComposer : MonoBehaviour
{
    // Added to the LookAt target's position, in the target's local frame.
    public Vector3 m_TrackedObjectOffset;
}

public class CinemachineVirtualCamera : MonoBehaviour
{
    public Transform LookAt;
    public LensSettings m_Lens = new LensSettings { FieldOfView = 60f };

    // The pipeline component of type T: here one on the same object, or null.
    public T GetCinemachineComponent<T>() where T : CinemachineComposer => GetComponent<T>();
}
