// Stands in for Mirror networking (NetworkAnimator): triggers go straight to the Animator.
using UnityEngine;

namespace Mirror;

public class NetworkAnimator : NetworkBehaviour
{
    public Animator animator;
    public void SetTrigger(string triggerName) => animator.SetTrigger(triggerName);
}
