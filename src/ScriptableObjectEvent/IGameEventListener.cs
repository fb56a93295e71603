/*
 * Declares a generic callback that receives one item of type T.
 */
namespace ScriptableObjectEvent
{
    public interface IGameEventListener<T>
    {
        void OnEventRaised(T item);
    }
}
