/*
 * Switches two lists of objects in opposite directions: ON shows activateObjects and hides
 * deactivateObjects, and OFF does the reverse.
 */
using UnityEngine;

namespace AlvoLio.UI
{
    public class LANRIRIA_ToggleUI : MonoBehaviour
    {
        [SerializeField] private GameObject[] activateObjects;
        [SerializeField] private GameObject[] deactivateObjects;
        
        public void ON()
        {
            // Hiding runs first, so an object in both lists ends up active after ON; OFF likewise
            // leaves it inactive.
            foreach (GameObject obj in deactivateObjects)
                obj.SetActive(false);

            foreach (GameObject obj in activateObjects)
                obj.SetActive(true);
        }

        public void OFF()
        {
            foreach(GameObject obj in deactivateObjects)
                obj.SetActive(true);

            foreach ( GameObject obj in activateObjects)
                obj.SetActive(false);
        }
    }
}
