// Stand-in for UnityEngine.Pool (Unity core): a working ObjectPool<T>.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        T Get();
        void Release(T element);
    }

    /// <summary>
    /// Lacks CountAll, CountActive, CountInactive and Clear, which Unity's ObjectPool has.
    /// </summary>
    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        readonly Stack<T> m_Stack;
        readonly Func<T> m_Create;
        readonly Action<T> m_OnGet, m_OnRelease, m_OnDestroy;
        readonly bool m_CollectionCheck;
        readonly int m_MaxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            m_Create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            m_Stack = new Stack<T>(defaultCapacity);
            m_OnGet = actionOnGet; m_OnRelease = actionOnRelease; m_OnDestroy = actionOnDestroy;
            m_CollectionCheck = collectionCheck; m_MaxSize = maxSize;
        }

        public T Get()
        {
            T element;
            if (m_Stack.Count == 0) element = m_Create();
            else element = m_Stack.Pop();
            m_OnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (m_CollectionCheck && m_Stack.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            m_OnRelease?.Invoke(element);
            if (m_Stack.Count < m_MaxSize) m_Stack.Push(element);
            else m_OnDestroy?.Invoke(element);
        }
    }
}
