using UnityEngine;

namespace Staple.Cam
{
    /// <summary>
    /// Fits the camera viewport to the target aspect ratio, centred, leaving bars over the rest of
    /// the window. The rect is computed once in Start, so a later window resize keeps the old rect.
    /// </summary>
    public class LetterBoxer : MonoBehaviour
    {
        public float TargetAspectWidth = 16;
        public float TargetAspectHeight = 9;

        // Sets the scaled rect of the camera at startup,
        // creating the black bars to make the game look how I want
        private void Start ()
        {
            // ideal aspect
            float targetaspect = TargetAspectWidth/TargetAspectHeight;
             
            // current aspect
            float windowaspect = (float)Screen.width / (float)Screen.height;
             
            // multiplier to the aspect so we can get the height we need
            float scaleheight = windowaspect / targetaspect;
             
            // the camera whose rect gets adjusted
            Camera camera = GetComponent<Camera>();

            // get the old screen
            Rect rect = camera.rect;
             
            // if the height in the rect is too big, then leave some room
            // otherwise, keep the width and get black bars on the sides
            if (scaleheight < 1.0f)
            {
                // very simple, since the width is already 1.0, so full window space in that direction
                //  just get the height add add black bars on the top and bottom
                rect.width = 1.0f;
                // Example: target 16:9 is 1.778, window 4:3 is 1.333, so scaleheight is 0.75,
                // giving height 0.75 and y 0.125 (bars on top and bottom).
                rect.height = scaleheight;
                rect.x = 0;
                rect.y = (1.0f - scaleheight) / 2.0f;
                 
            }
            else // add pillarbox
            {
                // scaleWidth
                float scalewidth = 1.0f / scaleheight;
                // width now so low to make room for the height
                rect.width = scalewidth;
                // sets height to fill window
                rect.height = 1.0f;
                // moves to fill middle screen
                rect.x = (1.0f - scalewidth) / 2.0f;
                // Example: window 21:9 is 2.333, so scaleheight is 1.3125 and scalewidth is 0.762,
                // giving x 0.119.
                rect.y = 0;
            }
             
            // set the camera rect to new rect (our ideal rect in the middle of a different screen)
            camera.rect = rect;
        }
    }
}
