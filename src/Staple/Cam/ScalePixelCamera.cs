using UnityEngine;

namespace Staple.Cam
{
    /// <summary>
    /// This script can be placed on any camera that needs to be pixel perfect. It scales the camera so the resolution of 
    /// the game needn't be checked.
    /// </summary>
    [ExecuteInEditMode]
    public class ScalePixelCamera : MonoBehaviour
    {
        public int TargetWidth = 640;
        public float PixelsToUnits = 100;
        public Camera[] AdditionalCameras = new Camera[0];
        /// <summary>
        /// Above 0 it replaces TargetWidth.
        /// </summary>
        public int ManualTargetWidth { get; set; }

        private int height;
        private Camera camera;
        
        private void Awake()
        {
            camera = GetComponent<Camera>();
        }
               
        private void Update()
        {
           // Runs every frame so window size and PixelsToUnits changes, as ZoomTo makes, apply at
           // once.
           SetOrthoSize();
        }

        public void SetOrthoSize()
        {
            if (ManualTargetWidth > 0)
            {
                // Height in target pixels at the window's aspect: 640 wide on a 1920x1080 view
                // gives 360.
                height = Mathf.RoundToInt((ManualTargetWidth / camera.pixelRect.width) * camera.pixelRect.height);
            }
            else
            {
                height = Mathf.RoundToInt((TargetWidth / camera.pixelRect.width) * camera.pixelRect.height);
            }

            // Half the view height in world units: 360 / 100 / 2 = 1.8, so one world unit spans
            // 100 target pixels.
            float orthographicSize = height / PixelsToUnits / 2;
            camera.orthographicSize = orthographicSize;

            for (int i = 0; i < AdditionalCameras.Length; i++)
            {
                // Extra cameras get the same size so their views line up.
                AdditionalCameras[i].orthographicSize = orthographicSize;
            }
        }
    }

}
