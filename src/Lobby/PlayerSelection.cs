/*
 * Skin picker that steps through skin prefabs. It replaces the single preview under skinHolder and
 * reports the new index to the lobby menu as SkinIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Lobby
{
    public class PlayerSelection : MonoBehaviour
    {
        [SerializeField]
        private PlayerListingMenu menu;

        [SerializeField]
        private GameObject[] skins;

        [SerializeField]
        private Button left, right;

        [SerializeField]
        private Transform skinHolder;

        private int _selection;

        public void ChangeSelection(int step)
        {
            _selection += step;
            // The end buttons are disabled at the limits, keeping steps of ±1 within range. For
            // example, with 3 skins index 2 disables right.
            left.interactable = _selection != 0;
            right.interactable = !(_selection == skins.Length - 1);
            // Assumes skinHolder always holds exactly one preview child to swap out.
            Destroy(skinHolder.GetChild(0).gameObject);
            Instantiate(skins[_selection], skinHolder);

            menu.ChangeSkinIndex(_selection);
        }
    }
}
