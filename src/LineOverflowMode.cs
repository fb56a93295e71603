#if UNITY_5_6_OR_NEWER
public enum LineOverflowMode
{
    Round,
    Shrink, 
    Extend
};
#endif
