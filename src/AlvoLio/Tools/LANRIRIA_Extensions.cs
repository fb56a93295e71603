/*
 * Adds a recursive tag search over a Transform's descendants and a MonoBehaviour helper that runs
 * an action now and again after each wait. The waits come from LANRIRIA_Helpers.GetWait, which
 * caches one WaitForSeconds per exact time value.
 */
using System.Collections;
using UnityEngine;

namespace AlvoLio.Tools
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Searches depth-first: each matching child is added before its own matches, followed by
        /// the next sibling. The parent itself is never tested, and a tree with no matches yields
        /// an empty list.
        /// </summary>
        public static System.Collections.Generic.List<GameObject> FindObjectsWithTag(this Transform parent, string tag)
        {
            System.Collections.Generic.List<GameObject> taggedGameObjects = new System.Collections.Generic.List<GameObject>();

            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.tag == tag)
                {
                    taggedGameObjects.Add(child.gameObject);
                }
                if (child.childCount > 0)
                {
                    taggedGameObjects.AddRange(FindObjectsWithTag(child, tag));
                }
            }
            return taggedGameObjects;
        }
    }

    /// <summary>
    /// Extentions for Monobehaviour
    /// </summary>
    public static class MonoBehaviourExtensions
    {
        /// <summary>
        /// Starts a coroutine that repeats an action every t seconds until the behaviour is destroyed.
        /// </summary>
        public static Coroutine StartRepeatingAction(this MonoBehaviour mono, System.Action call, float t)
        {
            return mono.StartCoroutine(RepeatingIEnumerator(mono, call, t));
        }

        private static IEnumerator RepeatingIEnumerator(MonoBehaviour mono, System.Action call, float t)
        {
            call.Invoke();
            yield return LANRIRIA_Helpers.GetWait(t);
            // Each pass starts a fresh coroutine on mono, so the handle returned by
            // StartRepeatingAction covers only the first pass; StopAllCoroutines on mono ends the
            // whole chain.
            mono.StartCoroutine(RepeatingIEnumerator(mono, call, t));
        }
    }
}
