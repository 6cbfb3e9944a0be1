// Stand-in for the Unity engine (which can't be had here): Transform hierarchy and RectTransform.
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    internal Transform parentField;
    internal List<Transform> children = new();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent { get => parentField; set => SetParent(value, true); }
    public Transform root => parentField == null ? this : parentField.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == parentField) return;
        for (Transform t = p; t != null; t = t.parentField) if (t == this) return;
        bool wasActive = gameObject.activeInHierarchy;
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        parentField?.children.Remove(this);
        parentField = p;
        p?.children.Add(this);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            localScale = Div(ws, p == null ? Vector3.one : p.lossyScale);
        }
        if (wasActive != gameObject.activeInHierarchy) Engine.Refresh(gameObject, true);
    }
    static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

    public Vector3 position
    {
        get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
        set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => parentField == null ? localRotation : parentField.rotation * localRotation;
        set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
    }
    public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
        return parentField == null ? v : parentField.TransformPoint(v);
    }
    public Vector3 InverseTransformPoint(Vector3 p) =>
        Div(Quaternion.Inverse(localRotation) * ((parentField == null ? p : parentField.InverseTransformPoint(p)) - localPosition), localScale);

    public void LookAt(Vector3 worldPosition)
    {
        Vector3 d = worldPosition - position;
        if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
    }
    public void Rotate(float x, float y, float z) => localRotation *= Quaternion.Euler(x, y, z);

    // A direct child by name (the scripts use no paths).
    public Transform Find(string n) => children.Find(c => c.gameObject.name == n);
}

/// <summary>
/// The stub's RectTransform adds nothing to Transform; Unity's RectTransform also carries anchors,
/// pivot, sizeDelta and rect for UI layout.
/// </summary>
public class RectTransform : Transform { }
