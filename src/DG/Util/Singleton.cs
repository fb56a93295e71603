/*
 * Gives each MonoBehaviour type T one shared instance, found lazily in the scene and kept unique
 * in Awake by destroying duplicates.
 */
using UnityEngine;

namespace DG.Util
{
    /// <summary>
    /// General Singleton.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T _instance;

        public static T Instance
        {
            get
            {
                // Unity's == reports a destroyed object as null, so a destroyed instance triggers
                // a fresh scene search.
                if (_instance == null)
                {
                    _instance = (T) FindObjectOfType(typeof(T));

                    if (_instance == null)
                    {
                        Debug.LogError("An _instance of " + typeof(T) +
                                       " is needed in the scene, but there is none.");
                    }
                }

                return _instance;
            }
        }

        protected virtual void Awake()
        {
            // Removes the whole GameObject, not just this component.
            if (Instance != this)
            {
                // Instance is another game object -> "DESTROY THIS NOT THAT!!!!"
                // Newly spawned gameobject shouldn't exist
                Destroy(gameObject);
            }
        }
    }
}
