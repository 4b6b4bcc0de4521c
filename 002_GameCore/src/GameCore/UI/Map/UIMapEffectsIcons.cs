/*
 * Shows a vertical list of timed effect rows on the map, each with an icon, a label and a fill
 * bar. Show is called repeatedly with an effect and its progress. dictOfTexts decides whether the
 * effect's type is shown at all, and the two lookup methods pick its sprite and colour. Rows are
 * pooled: active ones are keyed by effect type in dictOfElements, while allElements keeps every
 * row ever made so hidden ones can be reused. After each change, Reposition stacks the active rows
 * under the template's position, and OnDisable hides them all.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common.Game.Effects;
using GameCore.Common.Game.Items;
using GameCore;
using System.Linq;

namespace GameCore.UI.Map {
    public class UIMapEffectsIcons : MonoBehaviour {
        /// <summary>
        /// The instance is cached after the first lookup through UIMap.inst, so this component must
        /// sit on the same GameObject as UIMap.
        /// </summary>
        private static UIMapEffectsIcons instValue;
        /// <summary>
        /// The template row is hidden in Awake and cloned under its own parent, and its
        /// localPosition is where the top row goes.
        /// </summary>
        public UIMapEffectsIcons_Element prefab;

        /// <summary>
        /// These sprites and the colours below are set in the Inspector and paired to effect types
        /// by getSpriteByState and getColorByState.
        /// </summary>
        [Header(" == Спрайты эффектов == ", order = 1)]
        public Sprite
            sprSlow,
            sprFear,
            sprEnergyDrink,
            sprStun,
            sprFlashlight,
            sprRage,
            sprFury,
            sprBloodRage,
            sprAlone,
            sprHolyWater,
            sprInvisible,
            sprMask,
            sprBrokenHeart,

            sprHealItemSmall,
            sprHealItem,
            sprRepairItem,
            sprUnlockItem,
            sprAuraOfWisdom,
            sprManiacSlowdown;

        [Header(" == Цвета эффектов == ", order = 1)]
        public Color
            colorSlow,
            colorFear,
            colorEnergyDrink,
            colorStun,
            colorFlashlight,
            colorRage,
            colorFury,
            colorBloodRage,
            colorAlone,
            colorHolyWater,
            colorInvisible,
            colorMask,
            colorBrokenHeart,

            colorHealItemSmall,
            colorHealItem,
            colorRepairItem,
            colorUnlockItem,
            colorAuraOfWisdom,
            colorManiacSlowdown;

        public static UIMapEffectsIcons inst {
            get {
                if (instValue == null) {
                    instValue = UIMap.inst.GetComponent<UIMapEffectsIcons>();
                }
                return instValue;
            }
        }

        /// <summary>
        /// An EffectType with no case gets a null sprite; EnergyDrink and Adrenaline, and
        /// HealItemSmall and Assistance, share an icon.
        /// </summary>
        private Sprite getSpriteByState(EffectType ttype) {
            switch (ttype) {
                case EffectType.EnergyDrink:
                case EffectType.Adrenaline: {
                    return sprEnergyDrink;
                }
                case EffectType.Slow: {
                    return sprSlow;
                }
                case EffectType.Fear: {
                    return sprFear;
                }
                case EffectType.Stunned: {
                    return sprStun;
                }
                case EffectType.Flashlight: {
                    return sprFlashlight;
                }
                case EffectType.Madness: {
                    return sprRage;
                }
                case EffectType.Fury: {
                    return sprFury;
                }
                case EffectType.BloodRage: {
                    return sprBloodRage;
                }
                case EffectType.Loneliness: {
                    return sprAlone;
                }
                case EffectType.HolyWater: {
                    return sprHolyWater;
                }
                case EffectType.Invisibility: {
                    return sprInvisible;
                }
                case EffectType.Mask: {
                    return sprMask;
                }
                case EffectType.Heart: {
                    return sprBrokenHeart;
                }
                case EffectType.HealItemSmall: {
                    return sprHealItemSmall;
                }
                case EffectType.HealItem: {
                    return sprHealItem;
                }
                case EffectType.RepeairItem: {
                    return sprRepairItem;
                }
                case EffectType.UnlockItem: {
                    return sprUnlockItem;
                }
                case EffectType.Assistance: {
                    return sprHealItemSmall;
                }

                case EffectType.AuraOfWisdom: {
                    return sprAuraOfWisdom;
                }

                case EffectType.ManiacSlowdown: {
                    return sprManiacSlowdown;
                }
            }
            return null;
        }

        /// <summary>
        /// This mirrors getSpriteByState: the same pairs of effect types share a colour, and any
        /// EffectType without a case is white.
        /// </summary>
        private Color getColorByState(EffectType ttype) {
            switch (ttype) {
                case EffectType.EnergyDrink:
                case EffectType.Adrenaline: {
                    return colorEnergyDrink;
                }
                case EffectType.Slow: {
                    return colorSlow;
                }
                case EffectType.Fear: {
                    return colorFear;
                }
                case EffectType.Stunned: {
                    return colorStun;
                }
                case EffectType.Flashlight: {
                    return colorFlashlight;
                }
                case EffectType.Madness: {
                    return colorRage;
                }
                case EffectType.Fury: {
                    return colorFury;
                }
                case EffectType.Loneliness: {
                    return colorAlone;
                }
                case EffectType.HolyWater: {
                    return colorHolyWater;
                }
                case EffectType.Invisibility: {
                    return colorInvisible;
                }
                case EffectType.Mask: {
                    return colorMask;
                }
                case EffectType.Heart: {
                    return colorBrokenHeart;
                }
                case EffectType.HealItemSmall: {
                    return colorHealItemSmall;
                }
                case EffectType.HealItem: {
                    return colorHealItem;
                }
                case EffectType.RepeairItem: {
                    return colorRepairItem;
                }
                case EffectType.UnlockItem: {
                    return colorUnlockItem;
                }
                case EffectType.BloodRage: {
                    return colorBloodRage;
                }
                case EffectType.Assistance: {
                    return colorHealItemSmall;
                }
                case EffectType.AuraOfWisdom: {
                    return colorAuraOfWisdom;
                }

                case EffectType.ManiacSlowdown: {
                    return colorManiacSlowdown;
                }
            }
            return Color.white;
        }

        /// <summary>
        /// This flag makes Awake run its body once. Show also calls Awake directly, so the template
        /// is hidden even when Show comes before Unity's own Awake.
        /// </summary>
        private bool isAwaked = false;

        void Awake() {
            if (isAwaked) {
                return;
            }
            isAwaked = true;
            prefab.gameObject.SetActiveSafe(false);
        }

        /// <summary>
        /// dictOfElements holds the rows now on screen, one per effect type. allElements holds
        /// every row created, hidden ones included, for reuse and for OnDisable.
        /// </summary>
        private Dictionary<EffectType, UIMapEffectsIcons_Element> dictOfElements = new Dictionary<EffectType, UIMapEffectsIcons_Element>();
        private List<UIMapEffectsIcons_Element> allElements = new List<UIMapEffectsIcons_Element>();

        /// <summary>
        /// This table acts as the filter for Show: effect types not listed here are never
        /// displayed. Slow and ManiacSlowdown share the same label text.
        /// </summary>
        private static Dictionary<EffectType, string> dictOfTexts = new Dictionary<EffectType, string>() {
            {EffectType.Slow, "Замедление"},
            {EffectType.Fear, "Вам страшно"},
            {EffectType.EnergyDrink, "Энергетик"},
            {EffectType.Adrenaline, "Адреналин"},
            {EffectType.Stunned, "Оглушение"},
            {EffectType.Flashlight, "Ослепление"},
            {EffectType.Madness, "Безумие"},
            {EffectType.Fury, "Ярость"},
            {EffectType.BloodRage, "Преследование"},
            {EffectType.Loneliness, "Одиночество"},
            {EffectType.HolyWater, "Святая вода"},
            {EffectType.Invisibility, "Невидимость"},
            {EffectType.Mask, "Маскировка"},
            {EffectType.Heart, "Безмолвие"},
            {EffectType.HealItem, "Мед. набор"},
            {EffectType.HealItemSmall, "Бинты"},
            {EffectType.RepeairItem, "Инж. набор"},
            {EffectType.UnlockItem, "Отмычки"},
            {EffectType.Assistance, "Скорая помощь"},
            {EffectType.AuraOfWisdom, "Аура мудрости"},
            {EffectType.ManiacSlowdown, "Замедление"}
        };

        /// <summary>
        /// progress is the elapsed share of the effect. The bar fill is 1 - progress, so 0.25
        /// leaves a bar of 0.75, and 1 or more removes the row.
        /// </summary>
        public void Show(BaseEffect effect, float progress) {
            if (!dictOfTexts.ContainsKey(effect.effectType)) {
                return;
            }
            // Awake is called here so the template is hidden before any clone is made from it.
            Awake();
            if (progress >= 1) {
                // A hidden row stays in allElements, where a later Show for any type can pick it
                // up again.
                if (dictOfElements.ContainsKey(effect.effectType)) {
                    var e = dictOfElements[effect.effectType];
                    e.gameObject.SetActiveSafe(false);
                    dictOfElements.Remove(effect.effectType);
                }
                Reposition();
                return;
            }

            // A new effect type first reuses any row whose GameObject is inactive, and clones the
            // template only when no row is free.
            if (!dictOfElements.ContainsKey(effect.effectType)) {
                UIMapEffectsIcons_Element e = null;
                foreach (var element in allElements) {
                    if (!element.gameObject.activeSelf) {
                        e = element;
                        break;
                    }
                }
                if (e == null) {
                    // The clone is parented under the template's parent, so it lives in the same
                    // container that Reposition lays out.
                    e = NGUITools.AddChild(prefab.transform.parent.gameObject, prefab.gameObject).GetComponent<UIMapEffectsIcons_Element>();
                }
                dictOfElements.Add(effect.effectType, e);
                allElements.Add(e);
            }

            // Text, colour and sprite are reapplied on every call, so a reused row drops whatever
            // effect it showed before.
            var element1 = dictOfElements[effect.effectType];
            element1.progressBar.fillAmount = 1 - progress;

            element1.labelText.text = dictOfTexts[effect.effectType];

            element1.gameObject.SetActiveSafe(true);
            var lbl = element1.labelText;
            // The bar and the label share the effect's colour, and types without a colour case
            // fall back to white.
            var cl = getColorByState(effect.effectType);
            element1.progressBar.color = cl;
            lbl.color = cl;

            element1.sprIco.sprite2D = getSpriteByState(effect.effectType);
            Reposition();
        }

        /// <summary>
        /// Rows are stacked 85 units apart, downward from the template, in the order the dictionary
        /// yields its keys. For example, the third row (row 2) lands 170 units below the template.
        /// ToList iterates over a copy of the keys.
        /// </summary>
        void Reposition() {
            var row = 0;
            foreach (var k in dictOfElements.Keys.ToList()) {
                dictOfElements[k].transform.localPosition = prefab.transform.localPosition - Vector3.up * row * 85;
                row
                    ++;
            }
        }

        /// <summary>
        /// Every row is hidden and the active mapping is cleared, so after re-enabling, each effect
        /// gets its row anew through Show.
        /// </summary>
        void OnDisable() {
            foreach (var element in allElements) {
                element.gameObject.SetActiveSafe(false);
            }
            dictOfElements.Clear();
        }
    }//класс UIMapEffectsIcons
}
