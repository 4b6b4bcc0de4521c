/*
 * Holds the icon, label and fill bar that UIMapEffectsIcons sets for one effect row.
 */
using UnityEngine;
using GameCore;

namespace GameCore.UI.Map {
    public class UIMapEffectsIcons_Element : MonoBehaviour {
        public UI2DSprite sprIco;
        public UILabel labelText;
        public UI2DSprite progressBar;
    }//класс UIMapEffectsIcons_Element
}
