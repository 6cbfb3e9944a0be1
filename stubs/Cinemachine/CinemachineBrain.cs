// Stands in for Cinemachine (brain): on the main camera, each LateUpdate it aims the live (the one
// active and enabled) virtual camera at its LookAt target and copies its pose and field of view.
using UnityEngine;

namespace Cinemachine;

public class CinemachineBrain : MonoBehaviour
{
    void LateUpdate()
    {
        CinemachineVirtualCamera live = System.Array.FindLast(FindObjectsOfType<CinemachineVirtualCamera>(), vcam => vcam.enabled);
        if (live == null)
            return;

        if (live.LookAt != null)
        {
            CinemachineComposer composer = live.GetCinemachineComponent<CinemachineComposer>();
            Vector3 offset = composer != null ? composer.m_TrackedObjectOffset : Vector3.zero;
            live.transform.LookAt(live.LookAt.position + live.LookAt.rotation * offset);
        }
        transform.position = live.transform.position;
        transform.rotation = live.transform.rotation;
        GetComponent<Camera>().fieldOfView = live.m_Lens.FieldOfView;
    }
}
