using EvdaFen.Efa.Character;
using OurMallGame.Models.DB;
using UnityEngine;

namespace OurMallGame.Services
{
    /// <summary>
    /// The scene object of a placed piece of furniture: its art model (with the mannequin rig on a
    /// mannequin) and the view model of its bubble.
    /// </summary>
    public class FurnitureView : MonoBehaviour
    {
        public OmgFurniture FurnitureNew;
        public Transform ArtModel;
        public CharacterComponent MannequinComponent;
        public FurnitureViewModel ViewModel;

        /// <summary>
        /// A preview of a piece being placed, not yet bought.
        /// </summary>
        public bool IsPlaceHolder;

        public UserFurniture UserFurniture
        {
            get { return FurnitureNew != null ? FurnitureNew.UserFurniture : null; }
        }

        /// <summary>
        /// Builds the art model under this object (and the mannequin rig for a mannequin).
        /// </summary>
        public void Setup(OmgFurniture furniture)
        {
            FurnitureNew = furniture;
            GameObject art = new GameObject("ArtModel");
            art.transform.SetParent(transform, false);
            ArtModel = art.transform;
            if (furniture.IsMannequin)
                MannequinComponent = art.AddComponent<CharacterComponent>();
        }
    }
}
