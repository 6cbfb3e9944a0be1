/*
 * Shows and hides the options panel and keeps GameManager.instance.InOptions in step with it; the
 * panel starts hidden.
 */
using UnityEngine;

public class OptionsMenu : MonoBehaviour
{
    public GameObject Panel;

    void Awake()
    {
        Panel.SetActive(false);
    }

    public void OpenOptionsMenu()
    {
        Panel.SetActive(true);
        GameManager.instance.InOptions = true;
    }

    public void CloseOptionsMenu()
    {
        Panel.SetActive(false);
        GameManager.instance.InOptions = false;
    }
}
