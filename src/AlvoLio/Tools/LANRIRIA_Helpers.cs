using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoLio.Tools
{
    public static class LANRIRIA_Helpers
    {
        /// <summary>
        /// Keeps one WaitForSeconds per duration so repeated waits allocate nothing. Keys are exact
        /// floats, and the cache never shrinks.
        /// </summary>
        private static readonly Dictionary<float, WaitForSeconds> WaitDictionary = new Dictionary<float, WaitForSeconds>();

        public static WaitForSeconds GetWait(float time)
        {
            if (WaitDictionary.TryGetValue(time, out var wait)) return wait;

            WaitDictionary[time] = new WaitForSeconds(time);
            return WaitDictionary[time];
        }

        /// <summary>
        /// Calls a function, then waits for a certain amount of time.
        /// Function runs in a coroutine. 
        /// Lower performance than InvokeRepeating, so only use when needed.
        /// </summary>
        /// <param name="call"> Function to call </param>
        /// <param name="repeat"> Time between calls </param>
        /// <returns> Coroutine </returns>
        public static IEnumerator CoroutineRepeat(System.Action call, float repeat)
        {
            while (true)
            {
                call.Invoke();
                yield return GetWait(repeat);
            }
        }

    }
}
