using TMPro;
using UnityEngine;

/// <summary>
/// Shows one short message on screen at a time and hides it again after its duration.
/// </summary>
public class WarningText : MonoBehaviour
{
    public static WarningText instance;
    public TextMeshProUGUI text;

    void Awake()
    {
        instance = this;
        text.gameObject.SetActive(false);
    }

    public void ShowText(string message, float duration = 1f)
    {
        CancelInvoke(nameof(HideText));
        text.gameObject.SetActive(true);
        text.text = message;
        Invoke(nameof(HideText), duration);
    }

    void HideText()
    {
        text.gameObject.SetActive(false);
        // Cleared while hidden so the same message shown again counts as new.
        text.text = "";
    }
}
