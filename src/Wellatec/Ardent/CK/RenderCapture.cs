/*
 * Saves a PNG snapshot of what a chosen camera renders into its target texture, started from a UI
 * button. Start builds the output folder under the user's documents and checks that the camera and
 * its render texture are assigned; ExecuteScreenShot stops quietly if either is missing. During
 * the capture the optional card object is hidden and the background is cleared to transparent.
 * Both are restored afterwards, and a dialog shows the saved path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

namespace Wellatec.Ardent.CK
{
    public class RenderCapture : MonoBehaviour
    {
        private string m_outputPath;

        private RenderTexture m_screenCapRenderTexture;

        [SerializeField]
        private Camera m_renderCam;

        [SerializeField]
        private GameObject m_cardObject;

        void Start()
        {
            m_outputPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            m_outputPath = Path.Combine(m_outputPath, "Ardent Roleplay Screenshots/");

            if (m_renderCam == null)
            {
                Debug.LogError("Render Camera is null. Please allocate the Camera");
                return;
            }

            m_screenCapRenderTexture = m_renderCam.targetTexture;

            if (m_screenCapRenderTexture == null)
            {
                Debug.LogError("Render Texture is null. Please allocate the Render Texture File");
                return;
            }
        }

        // Pass this function to the button
        // Read screen contents into the texture
        public void TakeScreenShot()
        {
            // Runs as a coroutine so the capture can wait for the end of the frame.
            StartCoroutine(ExecuteScreenShot());
        }

        public IEnumerator ExecuteScreenShot()
        {
            if (m_renderCam == null || m_screenCapRenderTexture == null)
            {
                yield break;
            }

            
            // Waiting until the frame has finished rendering before the active render texture is
            // swapped and read.
            yield return new WaitForEndOfFrame();

            if (m_cardObject != null)
            {
                m_cardObject.SetActive(false);
            }


            Color currentBackgroundColor = m_renderCam.backgroundColor;
            // A clear background leaves alpha at zero wherever nothing is drawn, and the ARGB32
            // texture keeps that alpha in the PNG.
            m_renderCam.backgroundColor = Color.clear;

            
            RenderTexture currentRenderTexture = RenderTexture.active;
            // ReadPixels reads from RenderTexture.active, so the camera's texture must be active
            // for both Render and the read; the previous one is restored afterwards.
            RenderTexture.active = m_renderCam.targetTexture;
            m_renderCam.Render();
            Texture2D imageOverview = new Texture2D(m_renderCam.targetTexture.width, m_renderCam.targetTexture.height, TextureFormat.ARGB32, false);
            imageOverview.ReadPixels(new Rect(0, 0, m_renderCam.targetTexture.width, m_renderCam.targetTexture.height), 0, 0, true);
            imageOverview.Apply();

            // The tick count gives each capture its own file name based on the capture time.
            string filePath = Path.Combine(m_outputPath, string.Format("RenderCapture-{0}.png", DateTime.Now.Ticks));

            Evleren.Core.Utils.CoreFileIO.SaveImage(imageOverview, filePath, 100);

            // CleanUp
            RenderTexture.active = currentRenderTexture;
            // Destroys the temporary texture so that repeated captures do not pile up Texture2D
            // objects.
            Destroy(imageOverview);

            m_renderCam.backgroundColor = currentBackgroundColor;

            // Show notification to user

            InterfaceFactory.Instance.CreateDialogueBox().Setup("Screenshot", "Screenshot Captured. Saved to " + filePath, null, "");

            if (m_cardObject != null)
            {
                m_cardObject.SetActive(true);
            }
        }
    }
}
