// Stands in for Cinemachine (brain): on the main camera, each LateUpdate it aims the live (the one
// active and enabled) virtual camera at its LookAt target and copies its pose and field of view.
using UnityEngine;

namespace Cinemachine;

public class CinemachineBrain : MonoBehaviour
{
    void LateUpdate()
    {
        CinemachineVirtualCamera live = null;
        foreach (CinemachineVirtualCamera vcam in FindObjectsOfType<CinemachineVirtualCamera>())
            if (vcam.isActiveAndEnabled)
                live = vcam;
        if (live == null)
            return;

        Transform vcamTransform = live.transform;
        if (live.LookAt != null)
        {
            CinemachineComposer composer = live.GetCinemachineComponent<CinemachineComposer>();
            Vector3 offset = composer != null ? composer.m_TrackedObjectOffset : Vector3.zero;
            vcamTransform.LookAt(live.LookAt.position + live.LookAt.rotation * offset);
        }
        transform.position = vcamTransform.position;
        transform.rotation = vcamTransform.rotation;
        GetComponent<Camera>().fieldOfView = live.m_Lens.FieldOfView;
    }
}
