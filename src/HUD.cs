/*
 * Keeps the latest awakened HUD in instance; SetHudVisible records the flag and shows or hides
 * Panel.
 */
using UnityEngine;

public class HUD : MonoBehaviour
{
    public static HUD instance;
    public DeathHUD deathHUD;
    public GameObject Panel;
    public bool Visible = true;

    void Awake()
    {
        instance = this;
    }

    public void SetHudVisible(bool visible)
    {
        Visible = visible;
        Panel.SetActive(visible);
    }
}
