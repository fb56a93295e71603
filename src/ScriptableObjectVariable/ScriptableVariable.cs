/*
 * Base asset for variables that subclasses restore to their starting value through ResetValue.
 */
using UnityEngine;
namespace ScriptableObjectVariable
{
    public abstract class ScriptableVariable : ScriptableObject
    {
        public abstract void ResetValue();
    }
}
