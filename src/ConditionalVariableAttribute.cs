using System;
using UnityEngine;

/// <summary>
/// Inspector hint: the field is shown only while the bool field named by field equals show.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ConditionalVariableAttribute : PropertyAttribute
{
    public string field;
    public bool show;

    public ConditionalVariableAttribute(string field, bool show = true)
    {
        this.field = field;
        this.show = show;
    }
}
