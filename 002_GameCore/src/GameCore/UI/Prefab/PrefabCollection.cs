using System;
using System.Collections.Generic;
using GameCore.Common.Game;
using GameCore.Data;
using GameCore.UI.Common.Gizmos;
using GameCore.UI.Map;
using GameCore.UI.Map.Abilities;
using UnityEngine;

namespace GameCore.UI.Prefab
{
    /// <summary>
    /// The game's prefabs, loaded by name from Resources/PrefabCollection. The art is not part of
    /// this build, so a prefab loads as a blank GameObject; a blank is given here, once, what its
    /// users read from it (the components they get and the children they count on), and only what
    /// it lacks.
    /// </summary>
    public static class PrefabCollection
    {
        const string folder = "PrefabCollection/";

        /// <summary>
        /// By prefab name: what the users of the prefab expect on it.
        /// </summary>
        static readonly Dictionary<string, Action<GameObject>> expectedContent = new Dictionary<string, Action<GameObject>>
        {
            // UIDialogs.InitPopup: the text goes into the label of the first child, and the popup
            // goes away when its own TweenAlpha ends.
            { "Popup", go => { NeedChild<UILabel>(go, "Popup/Label"); Need<TweenAlpha>(go); } },
            // GoToButton.Init and PlayerStatusbarManager: the marker follows its target.
            { "ObjectMoveToButton", go => { Need<GoToButton>(go); Need<UIFollowTarget>(go); } },
            { "ObjectStatusbarPlayer", go => { Need<UIStatusBarPlayer>(go); Need<UIFollowTarget>(go); } },
            // UIAbilityButton: the button, its border and its text show in the container that
            // the target's status shows and hides; the button's collider is the tap area it sizes.
            { "UIAbilityButton", go =>
            {
                Need<UIFollowTarget>(go);
                var ability = go.GetComponent<UIAbilityButton>();
                foreach (Component part in new Component[] {ability.button, ability.border, ability.text})
                    part.transform.SetParent(ability.container.transform, false);
                Need<BoxCollider>(ability.button.gameObject);
            } },
            // UIItemButton: the item's icon shows on the button, which a tap lands on; the whole
            // pops (TweenScale) when the item's cooldown is over.
            { "UIItemButton", go =>
            {
                Need<TweenScale>(go);
                var item = go.GetComponent<UIItemButton>();
                item.icon.transform.SetParent(item.button.transform, false);
                Need<BoxCollider>(item.button.gameObject);
            } },
            // GeneratorController: the not-working effect is played and stopped.
            { "effect_GeneratorNotWorking", go => Need<Particles.GeneratorEffectsController>(go) },
            // MoveController, through ParticleEffect.SetEffectState.
            { "DarkCloudPlayerTeleportation", go => Need<ParticleEffect>(go) },
        };

        static readonly HashSet<GameObject> completed = new HashSet<GameObject>();

        static PrefabCollection()
        {
            // ViewsController: each character view moves with a CharacterController and is
            // animated by an AnimationController, which drives the model's Animator.
            foreach (CharacterViewTypes viewType in Enum.GetValues(typeof(CharacterViewTypes)))
                expectedContent[viewType.ToPrefabTag()] = go => { Need<CharacterController>(go); Need<AnimationController>(go); Need<Animator>(go); };
        }

        public static GameObject GetPrefab(string name)
        {
            return Complete(Resources.Load<GameObject>(folder + name), name);
        }

        /// <summary>
        /// The prefab named after the component type, which carries that component.
        /// </summary>
        public static GameObject GetPrefab<T>() where T : Component
        {
            var prefab = Resources.Load<T>(folder + typeof(T).Name);
            return Complete(prefab == null ? null : prefab.gameObject, typeof(T).Name);
        }

        static GameObject Complete(GameObject prefab, string name)
        {
            Action<GameObject> fill;
            if (prefab != null && completed.Add(prefab) && expectedContent.TryGetValue(name, out fill))
                fill(prefab);
            return prefab;
        }

        static void Need<T>(GameObject go) where T : Component
        {
            if (go.GetComponent<T>() == null)
                go.AddComponent<T>();
        }

        /// <summary>
        /// A first child carrying T, for a prefab that has no children; the child is a blank part
        /// loaded from the prefab's folder, like the prefab itself.
        /// </summary>
        static void NeedChild<T>(GameObject go, string path) where T : Component
        {
            if (go.transform.childCount > 0)
                return;
            var child = Resources.Load<T>(folder + path);
            child.transform.SetParent(go.transform, false);
        }
    }
}
