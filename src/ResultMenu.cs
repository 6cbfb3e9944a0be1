/*
 * Result screen that stays hidden until OpenResultMenu runs after a delay. It then shows the star
 * rating from GameManager, a difficulty label set by player count, and a points total that counts
 * up each frame. Only the host's return button stays usable, and pressing it raises ReturnAction
 * for GameManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity;
using TMPro;
using UnityEngine.UI;
using System;

public class ResultMenu : MonoBehaviour
{
    public GameObject Panel;
    public Transform StarContainer;
    public GameObject StarPrefab;
    public Button returnButton;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI PointsText;
    public TextMeshProUGUI DifficultyText;
    float points;

    public Action<ResultMenu> ReturnAction;

    void Awake()
    {
        Panel.SetActive(false);
    }

    void Start()
    {

    }

    void Update()
    {
        if (Panel.activeSelf) {
            // Each frame the shown value moves 10% of the way to the real total: with a target of
            // 300 it goes 0, 30, 57 and so on. It snaps to the target once the gap is under 1.
            points = Mathf.Lerp(points, GameManager.instance.points, 0.1f);
            points = (GameManager.instance.points - points) < 1 ? GameManager.instance.points : points;
            PointsText.text = ((int)points).ToString();
        }
    }
    public IEnumerator OpenResultMenu(bool isServer, float delay)
    {
        yield return new WaitForSeconds(delay);
        Cursor.lockState = CursorLockMode.None;
        Panel.SetActive(true);
        int stars = GameManager.instance.CalculateResult();
        if(stars == 0) {
            TitleText.text = "Oh No...";
        }
        int count = GameNetworkManager.instance.RoomPlayers.Count;
        // Four or more players show "Party", two or three "Band", and one "Solo".
        if(count > 3) {
            DifficultyText.text = "Party";
        }
        else if (count > 1) {
            DifficultyText.text = "Band";
        }
        else {
            DifficultyText.text = "Solo";
        }
        // Builds three stars. Earned ones animate one after another at 0.2, 0.5 and 0.8 seconds,
        // and the rest have their fill hidden.
        for(int i = 0; i < 3; i++) {
            GameObject star = Instantiate(StarPrefab, StarContainer);
            if(stars > i) {
                star.GetComponent<ResultStar>().Invoke("PlayAnimation", 0.2f + i * 0.3f);
            }
            else {
                star.GetComponent<ResultStar>().SetFillImage(false);
            }
        }
        if (!isServer) {
            setReturnButton("Waiting on host", false);
        }
    }

    /// <summary>
    /// The button is disabled before the callback runs, so a second press cannot raise the action
    /// again.
    /// </summary>
    public void InvokeReturnAction() {
        setReturnButton("Returning...", false);
        ReturnAction?.Invoke(this);
    }

    void setReturnButton(string text, bool interactable) {
        returnButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
        returnButton.interactable = interactable;
    }
}
