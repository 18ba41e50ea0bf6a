using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The camera that shows a product close up, placed at the product's close-up offset.
    /// </summary>
    public class CloseUpCameraService : MonoBehaviour
    {
        /// <summary>
        /// Gives the product a new close-up offset and moves the camera to it.
        /// </summary>
        public void ApplyProductNewSetting(Product product, Vector3 offset)
        {
            if (product == null)
                return;
            product.CloseUpOffsetX = offset.x;
            product.CloseUpOffsetY = offset.y;
            product.CloseUpOffsetZ = offset.z;
            transform.localPosition = offset;
        }
    }
}
