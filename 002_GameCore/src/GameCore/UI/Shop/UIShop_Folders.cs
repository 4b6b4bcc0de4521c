/*
 * Tab for one shop folder. A static active folder, shared by every tab, decides which tab is drawn
 * as active. Assigning it redraws the old and the new tab, using folder sprites held by UIShop.
 */
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Shop {
    public class UIShop_Folders : MonoBehaviour {
        public static UIShop_Folders activeFolder {
            get { return activeFolderValue; }
            // The old value may be null, as on the first assignment. The new value gets
            // UpdateState without a check, so only a non-null tab can be assigned.
            set {
                UIShop_Folders oldValue = activeFolderValue;
                activeFolderValue = value;
                if (oldValue != null) oldValue.UpdateState();
                activeFolderValue.UpdateState();
            }
        }

        private static UIShop_Folders activeFolderValue;

        public UI2DSprite sprFolder;

        public GameObject activeState;
        public GameObject disactiveState;

        void Awake() {
            UpdateState();
        }

        /// <summary>
        /// The button flag ties clickability to the active state. UpdateState passes false, so
        /// there the button's enabled state is left as it is.
        /// </summary>
        public void SetActiveState(bool active, bool button = false) {
            activeState.SetActiveSafe(active);
            disactiveState.SetActiveSafe(!active);

            sprFolder.sprite2D = !active ? UIShop.instance.sprFolderDisactive.sprite2D : UIShop.instance.sprFolderActive.sprite2D;

            if (button) {
                gameObject.GetComponent<GalvaroSimpleButton>().isEnabled = active;
            }
        }

        public void UpdateState() {
            SetActiveState(activeFolderValue == this);
        }
    }
}
