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
            float xOffset = (Screen.width * _offset);
            float yOffset = (Screen.height * _offset);
            if (touchPosition.x < xOffset || touchPosition.x > Screen.width - xOffset)
            {
                return false;
            }
            else if (touchPosition.y < yOffset || touchPosition.y > Screen.height - yOffset)
            {
                return false;
            }

            return true;
        }
    }
}
