using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The boutique's play camera: what the player may do with it (pan, zoom, turn) and the
    /// position it settles at. One per scene, made on first use.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        private static CameraController _instance;

        public bool AllowPanning = true;
        public bool AllowZooming = true;
        public bool AllowYawing = true;

        /// <summary>Where the camera moves to when the player lets go.</summary>
        public Vector3 IdealPosition;

        public static CameraController Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new GameObject("CameraController", typeof(Camera)).AddComponent<CameraController>();
                return _instance;
            }
        }

        void Awake()
        {
            _instance = this;
            IdealPosition = transform.localPosition;
        }
    }
}
