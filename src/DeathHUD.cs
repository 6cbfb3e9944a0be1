/*
 * Shows a death panel with a message and, each frame, counts down the given player's remaining
 * death time, hiding the panel once that time reaches zero.
 */
using UnityEngine;
using TMPro;

public class DeathHUD : MonoBehaviour
{
    public GameObject Panel;
    public TextMeshProUGUI DeathText;
    public TextMeshProUGUI DeathTimer;
    PlayerControl pc;
    bool Dead;

    public void SetDeathHUD(string text, PlayerControl pc) {
        DeathText.text = text;
        this.pc = pc;
        Dead = true;
        Panel.SetActive(true);
    }

    void Update()
    {
        if(Dead) {
            // The int cast truncates, so 2.7 seconds left shows as 2.
            DeathTimer.text = ((int)pc.deathTime).ToString();
            if(pc.deathTime <= 0) {
                Panel.SetActive(false);
                Dead = false;
            }
        }
    }
}
