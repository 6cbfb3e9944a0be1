// Stands in for TextMeshPro (TMP_Text, TextMeshProUGUI): the screen is the console, so a text
// prints "[<object name>] <text>" when it changes while its object is active and it is enabled.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public class TMP_Text : Graphic
{
    [SerializeField]
    protected string m_text = "";

    public virtual string text
    {
        get => m_text;
        set
        {
            if (m_text != value && isActiveAndEnabled)
                Console.WriteLine($"[{gameObject.name}] {value}");
            m_text = value;
        }
    }
}

public class TextMeshProUGUI : TMP_Text { }
