/*
 * Keeps one UI spawner instance that creates world-space option wheels on a station's Canvas and
 * screen indicators on its own Canvas. Indicators added through AddTargetIndicator are refreshed
 * every frame until RemoveTargetIndicator drops and destroys them.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Mirror;
using Mirror.Examples.Chat;
using Mirror.Examples.MultipleScenes;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class UISpawner : MonoBehaviour
{
    public static UISpawner instance;
    List<TargetIndicator> targetIndicators = new List<TargetIndicator>();
    public GameObject WheelPrefab;
    public GameObject WarningIndicatorPrefab;
    public GameObject OrderUIPrefab;

    void Awake()
    {
        // A second spawner destroys only this component, not its GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (targetIndicators.Count > 0)
        {
            foreach (TargetIndicator indicator in targetIndicators)
            {
                indicator.UpdateIndicator();
            }
        }
    }

    public GameObject SpawnOptionsWheel(CraftingStation ws, GameObject argument, GameObject caller)
    {
        GameObject spawnedWheel = Instantiate(WheelPrefab, ws.transform.Find("Canvas").transform);
        OptionWheel wheel = spawnedWheel.GetComponent<OptionWheel>();

        // The station's child named Canvas is moved to the caller's hit point. Then 2 * position -
        // head mirrors the head through the canvas; for example, a canvas at (0,0,0) and a head at
        // (0,1,-2) give (0,-1,2), so LookAt points the forward axis away from the viewer.
        ws.transform.Find("Canvas").transform.position = caller.GetComponent<PlayerControl>().hit.point;

        RectTransform wheelTransform = wheel.GetComponent<RectTransform>();
        // The prefab's scale is multiplied by 0.003 for world space.
        wheelTransform.localScale *= 0.003f;

        Transform canvas = ws.transform.Find("Canvas").transform;
        canvas.LookAt(2 * canvas.position - caller.GetComponent<PlayerMovement>().Head.transform.position);

        wheel.SpawnButtons(ws, argument, caller);

        return spawnedWheel;
    }

    //Target Indicator functions
    public TargetIndicator AddTargetIndicator(GameObject target, Vector3 offset, Color color, Sprite sprite = null)
    {
        // Requires a Canvas on this same GameObject; indicators are placed using Camera.main.
        var indicator = Instantiate(WarningIndicatorPrefab, GetComponent<Canvas>().transform).GetComponent<TargetIndicator>();
        indicator.InitializeIndicator(target, Camera.main, GetComponent<Canvas>(), offset, color, sprite);
        targetIndicators.Add(indicator);
        return indicator;
    }

    public void RemoveTargetIndicator(TargetIndicator indicator)
    {
        // The indicator is removed from the list before it is destroyed, so Update stops calling
        // it.
        targetIndicators.Remove(indicator);
        Destroy(indicator.gameObject);
    }
}
