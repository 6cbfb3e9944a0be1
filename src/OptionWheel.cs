/*
 * Radial menu for a crafting station. SpawnButtons lays out one sector and one button per station
 * option, clockwise from the top, and records the station, the held object and the user. Each
 * frame, Update turns the station's canvas to face the user, maps the mouse angle around its
 * centre to a sector and highlights it. Releasing the left button calls ClickEnd, which runs the
 * selected option's events or cancels crafting and then removes the wheel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;



public class OptionWheel : MonoBehaviour
{
    public OptionChoice OptionPrefab;
    public GameObject CirclePart;
    List<GameObject> CircleParts;
    public OptionChoice SelectedOption;
    public List<OptionChoice> Options;
    public GameObject Argument;
    private GameObject user;
    public CraftingStation workstation;
    

    /// <summary>
    /// With four options the step is a quarter turn, so button 1 sits at (100, 0), right of centre,
    /// and its sector, filled to a quarter, is rotated to -45 degrees.
    /// </summary>
    public void SpawnButtons(CraftingStation ws, GameObject argument, GameObject caller)
    {
        CircleParts = new List<GameObject>();
        for (int i = 0; i < ws.Options.Length; i++)
        {
            float piece = ((2 * Mathf.PI) / ws.Options.Length);
            float x = piece * i;
            GameObject part = Instantiate(CirclePart, transform);
            part.transform.Find("BG").GetComponent<Image>().fillAmount = 1 / (float)ws.Options.Length;
            part.transform.localEulerAngles = new Vector3(0, 0, (-x + piece / 2) * Mathf.Rad2Deg);
            CircleParts.Add(part);
            OptionChoice choice = Instantiate(OptionPrefab, transform);
            choice.transform.localPosition = new Vector3(Mathf.Sin(x), Mathf.Cos(x)) * 100;
            choice.SetOption(ws.Options[i].image, ws.Options[i].Text, ws.Options[i].Color, ws.Options[i]);
            choice.MyOptionWheel = this;
            Options.Add(choice);
            
            
        }
        // Sets the station's Argument too, so the chosen option's handlers can read the held
        // object.
        ws.Argument = argument;
        Argument = argument;
        workstation = ws;
        user = caller;
    }
    private void Update()
    {
        Transform canvasTransform = workstation.transform.Find("Canvas").transform;
        // Looks at the head's mirror image through the canvas, which points the canvas's forward
        // axis away from the head.
        canvasTransform.LookAt(2 * canvasTransform.position - user.GetComponent<PlayerMovement>().Head.transform.position);

        Vector3 centerScreenPoint = Camera.main.WorldToScreenPoint(canvasTransform.position);
        Vector2 mousePos = Input.mousePosition;


        float step = (2 * Mathf.PI) / Options.Count;
        float offset = step / 2;
        // Converts the screen angle to one measured clockwise from straight up, shifted by half a
        // step so each sector spans its button. With four options, a mouse directly right gives
        // 3π/4, index 1; directly above gives π/4, index 0.
        float flippedRad = (2 * Mathf.PI) - (Mathf.Atan2(mousePos.y - centerScreenPoint.y, mousePos.x - centerScreenPoint.x) + Mathf.PI);
        flippedRad += -(Mathf.PI / 2) + (offset);
        if (flippedRad < 0) flippedRad += 2 * Mathf.PI;
        if (flippedRad >= 2 * Mathf.PI) flippedRad -= 2 * Mathf.PI;

        int activeIndex = (int)(flippedRad / step);

        // Dead zone near the centre: when the screen distance in pixels times the head-to-canvas
        // distance is below 70, nothing is selected. At 3 units away, the cursor must be about 23
        // pixels out.
        if (Vector2.Distance(centerScreenPoint, mousePos) * Vector3.Distance(user.GetComponent<PlayerMovement>().Head.transform.position, canvasTransform.position) < 70)
        {
            activeIndex = -1;
        }

        if (activeIndex == -1)
        {
            SelectedOption = null;
        }

        // Sets SelectedOption to the active entry, highlights its button and sector and eases them
        // towards a larger scale; the rest fade and shrink back to normal size.
        for (int i = 0; i < Options.Count; ++i)
        {
            if (i == activeIndex)
            {
                SelectedOption = Options[i];
                Options[i].BG.color = Color.white;
                Options[i].transform.localScale = Vector3.Lerp(Options[i].transform.localScale, new Vector3(1.25f, 1.25f, 1.25f), 0.1f);

                CircleParts[i].transform.Find("BG").GetComponent<Image>().color = new Color(0, 0, 0, 0.8f);
                CircleParts[i].transform.Find("BG").localScale = Vector3.Lerp(CircleParts[i].transform.Find("BG").localScale, new Vector3(1.5f, 1.5f, 1.5f), 0.1f);
                
            }
            else
            {
                Options[i].BG.color = new Color(1, 1, 1, 0.3f);
                Options[i].transform.localScale = Vector3.Lerp(Options[i].transform.localScale, Vector3.one, 0.1f);

                CircleParts[i].transform.Find("BG").GetComponent<Image>().color = new Color(0, 0, 0, 0.6f);
                CircleParts[i].transform.Find("BG").localScale = Vector3.Lerp(CircleParts[i].transform.Find("BG").localScale, Vector3.one, 0.1f);

            }
        }
        // Releasing the left mouse button ends the wheel with whatever is highlighted in that
        // frame.
        if (Input.GetMouseButtonUp(0)) ClickEnd();
    }

    /// <summary>
    /// Losing focus also ends the wheel, and without a cancel flag a highlighted option is still
    /// run.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus) ClickEnd();
    }

    void OnEnable()
    {
    }
    void OnDisable()
    {

    }

    

    public void Click()
    {
        Debug.Log("Start");
    }

    /// <summary>
    /// Runs the selected option's events unless cancelled or nothing is selected, in which case
    /// crafting is stopped. Argument is cleared only after the handlers have run, so they can still
    /// read it, and disabling stops Update before the object is destroyed.
    /// </summary>
    public void ClickEnd(bool cancelled = false)
    {
        if (SelectedOption && !cancelled)
        {
            BaseEventData eventData = new BaseEventData(EventSystem.current);
            eventData.selectedObject = this.gameObject;
            SelectedOption.Option.TriggeredFunctions.Invoke(eventData);
        }
        else
        {
            workstation.StopCrafting(null);
        }
        workstation.Argument = null;
        enabled = false;
        Destroy(gameObject);
    }
}
