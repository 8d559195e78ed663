using UnityEngine;

namespace Wellatec.Core.Utils
{
    public static class TouchInputUtils
    {
        /// <summary>
        /// Returns true when the touch position is within the center of the screen bound by a percentage offset given.Touching close to the edges of a device may cause the returned value to be false.
        /// </summary>
        public static bool IsTouchInCenterBounds(this Touch _touch, float _offset = .1f)
        {
            Vector2 touchPosition = _touch.position;
            float screenWidth = (Screen.width * _offset);
            float screenHeight = (Screen.height * _offset);
            if (touchPosition.x < screenWidth || touchPosition.x > Screen.width - screenWidth)
            {
                return false;
            }
            else if (touchPosition.y < screenHeight || touchPosition.y > Screen.height - screenHeight)
            {
                return false;
            }

            return true;
        }
    }
}
