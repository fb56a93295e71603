namespace ScriptableObjectEvent
{
    /// <summary>
    /// Empty payload of events that carry no data.
    /// </summary>
    [System.Serializable]
    public struct Void { }
}
