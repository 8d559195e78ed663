/*
 * Captures the screen into a texture and saves it to the device gallery. In landscape it first
 * rotates the pixels so the saved image matches how the device is held.
 */
using UnityEngine;
using System;

namespace Wellatec.Core.Utils
{
    public static class ScreenshotUtils
    {
        public static void TakeScreenshot(string _fileName, RotationEnabledViewModel _rotationVM = null)
        {
            Texture2D screenShot = ScreenCapture.CaptureScreenshotAsTexture();
            // Without a view model, or in portrait, the capture is saved as is.
            if(_rotationVM != null && _rotationVM.isPortraitOrientation == false)
            {
                screenShot = RotateScreenshotToDeviceRotation(_rotationVM, screenShot);
            }
            NativeGallery.SaveImageToGallery(screenShot, "ArdentRoleplay", _fileName,(bool _success, string _path)=> 
            {
                // Runs whether or not the save succeeded, forcing a collection and unloading
                // assets that are no longer referenced.
                GC.Collect();
                Resources.UnloadUnusedAssets();
            });
        }

        private static Texture2D RotateScreenshotToDeviceRotation(RotationEnabledViewModel _rotationVM, Texture2D _screenshot)
        {
            // Width and height are swapped because a quarter turn turns a W×H image into H×W.
            Texture2D rotatedScreenShot = new Texture2D(_screenshot.height, _screenshot.width, _screenshot.format, mipChain: false);
            Color32[] screenColorPixels = _screenshot.GetPixels32();
            Color32[] rotatedColorPixels = new Color32[_screenshot.width * _screenshot.height];
            for(int h = 0; h < _screenshot.height; h++)
            {
                for(int w = 0; w < _screenshot.width; w++)
                {
                    if(_rotationVM.isLandscapeLeftOrientation)
                    {
                        // Source pixel (w, h) goes to row w, column H-1-h of the new H-wide image.
                        // For example, with W=4 and H=2, source index 0 moves to index 1.
                        rotatedColorPixels[(_screenshot.height - 1 - h) + w * _screenshot.height] = screenColorPixels[w + h * _screenshot.width];
                    }
                    else if(_rotationVM.isLandscapeRightOrientation)
                    {
                        // This is the opposite quarter turn, sending (w, h) to row W-1-w, column
                        // h. If neither landscape flag is set, every pixel stays the default
                        // Color32 with all channels zero.
                        rotatedColorPixels[h + (_screenshot.width - 1 - w) * _screenshot.height] = screenColorPixels[w + h * _screenshot.width];
                    }
                }
            }
            rotatedScreenShot.SetPixels32(rotatedColorPixels);
            rotatedScreenShot.Apply();
            return rotatedScreenShot;
        }
    }
}
