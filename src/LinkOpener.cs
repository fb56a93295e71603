/*
 * Opens the given URL through Application.OpenURL, for use from UI events.
 */
using UnityEngine;

public class LinkOpener : MonoBehaviour
{
    public void OpenLink(string link)
    {
        Application.OpenURL(link);
    }
}
