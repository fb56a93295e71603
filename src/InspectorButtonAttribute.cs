/*
 * Field attribute that carries a method name and a button width for an inspector property drawer
 * to read. Each attribute's width starts from the shared default.
 */
using System;
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Field)]
public class InspectorButtonAttribute : PropertyAttribute
{
    public readonly string MethodName;

    private float _buttonWidth = kDefaultButtonWidth;
    public float ButtonWidth
    {
        get { return _buttonWidth; }
        set { _buttonWidth = value; }
    }

    public InspectorButtonAttribute(string MethodName)
    {
        this.MethodName = MethodName;

    }

    /// <summary>
    /// Static and writable, and read when each attribute is constructed, so changing it affects
    /// only attributes created afterwards.
    /// </summary>
    public static float kDefaultButtonWidth = 80;
}
