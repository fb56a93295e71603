/*
 * Saves a screenshot to a file with a .jpg name in a Screenshots folder under the working
 * directory when the bound input action starts.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace AlvoLio.Tools
{
    public class LANRIRIA_ScreenCapture : MonoBehaviour
    {
        public void TakeScreenShot(InputAction.CallbackContext context)
        {
            // Only the started phase captures, so one press yields one file rather than one per
            // phase.
            if (context.started)
            {
                var relativePath = "Screenshots";

                Directory.CreateDirectory(relativePath);

                var baseFolder = Directory.GetCurrentDirectory() + "/" + relativePath;
                // Named from local time to the second, so two presses within one second get the
                // same name.
                var screenshotName = DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".jpg";
                var location = baseFolder + "/" + screenshotName;
                
                Debug.Log("Screenshot saved in: " + location);
                ScreenCapture.CaptureScreenshot(location);
            }
        }
    }
}
