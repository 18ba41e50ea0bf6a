using System;
using System.Collections;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The orthographic camera that shows characters close up: framed for dress-up (beside a UI
    /// anchor when given), for dialogs, and for snapshots, which clear to a flat background.
    /// </summary>
    public class OrthographicCameraSetup : MonoBehaviour
    {
        public const float DressupSize = 1.1f;
        public const float DialogSize = 1.5f;
        public static readonly Vector3 DressupPosition = new Vector3(0f, 0.9f, 0f);

        private CameraClearFlags _savedClearFlags;
        private Color _savedBackground;
        private bool _inSnapshot;

        public Camera OrthographicCamera
        {
            get
            {
                Camera camera = GetComponent<Camera>();
                if (camera == null)
                {
                    camera = gameObject.AddComponent<Camera>();
                    camera.orthographic = true;
                }
                return camera;
            }
        }

        /// <summary>
        /// Frames the dress-up character; with an anchor, the camera is moved so the character
        /// stands clear of that UI.
        /// </summary>
        public void SetupDressupCamera(Transform anchorUI)
        {
            Camera camera = OrthographicCamera;
            camera.orthographic = true;
            camera.orthographicSize = DressupSize;
            transform.localPosition = anchorUI != null
                ? new Vector3(DressupPosition.x - anchorUI.localPosition.x * 0.001f, DressupPosition.y, DressupPosition.z)
                : DressupPosition;
        }

        public void ChangeToDialogMode()
        {
            Camera camera = OrthographicCamera;
            camera.orthographic = true;
            camera.orthographicSize = DialogSize;
            transform.localPosition = Vector3.zero;
        }

        /// <summary>Stops the camera's moves in progress.</summary>
        public void KillAnimations()
        {
            StopAllCoroutines();
        }

        /// <summary>The camera clears to a transparent background for a snapshot.</summary>
        public void SetupDressupSnapshotCamera()
        {
            Camera camera = OrthographicCamera;
            if (!_inSnapshot)
            {
                _savedClearFlags = camera.clearFlags;
                _savedBackground = camera.backgroundColor;
                _inSnapshot = true;
            }
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        }

        public void RevertDressupSnapshotCamera()
        {
            if (!_inSnapshot)
                return;
            Camera camera = OrthographicCamera;
            camera.clearFlags = _savedClearFlags;
            camera.backgroundColor = _savedBackground;
            _inSnapshot = false;
        }

        /// <summary>
        /// Takes the snapshot twice, over white and over black (what differs between the two is
        /// what is transparent), at the end of the frame.
        /// </summary>
        public void TakeSnapShotWith2Textures(int width, int height, Action<Texture2D, Texture2D> onTaken, Action onFailed)
        {
            StartCoroutine(TakeSnapshots(width, height, onTaken, onFailed));
        }

        private IEnumerator TakeSnapshots(int width, int height, Action<Texture2D, Texture2D> onTaken, Action onFailed)
        {
            yield return new WaitForEndOfFrame();
            SetupDressupSnapshotCamera();
            Texture2D whiteBg = ScreenCapturer.Render(OrthographicCamera, width, height, Color.white);
            Texture2D blackBg = ScreenCapturer.Render(OrthographicCamera, width, height, Color.black);
            RevertDressupSnapshotCamera();
            if (whiteBg == null || blackBg == null)
            {
                if (onFailed != null)
                    onFailed();
            }
            else if (onTaken != null)
            {
                onTaken(whiteBg, blackBg);
            }
        }
    }
}
