/*
 * One button on an option wheel. SetOption fills its icon, label and background colour and stores
 * the action to run. MyOptionWheel finds the owning wheel on first use when none was assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class OptionChoice : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image Icon;
    public Image BG;
    public TextMeshProUGUI text;
    public Color color;
    private OptionWheel myOptionWheel;
    public OptionWheel MyOptionWheel
    {
        get
        {
            if(myOptionWheel == null)
            {
                myOptionWheel = GetComponentInParent<OptionWheel>();
            }
            return myOptionWheel;
        }
        set { myOptionWheel = value; }
    }
    public TriggeredAction Option;

    /// <summary>
    /// The background colour set here is replaced once the wheel's Update runs, since it paints BG
    /// white or translucent white every frame.
    /// </summary>
    public void SetOption(Sprite icon, string txt, Color color, TriggeredAction opt)
    {
        Icon.sprite = icon;
        text.text = txt;
        this.color = color;
        BG.color = this.color;
        Option = opt;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    
}
