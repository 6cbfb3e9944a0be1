/*
 * A single result star whose fill can be hidden or played in through the Animator's "Fill"
 * trigger.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultStar : MonoBehaviour
{
    public Image fillImage;
    public void SetFillImage(bool enabled) {
        fillImage.enabled = enabled;
    }
    public void PlayAnimation() {
        GetComponent<Animator>().SetTrigger("Fill");
    }
}
