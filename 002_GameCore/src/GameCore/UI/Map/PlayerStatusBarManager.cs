/*
 * Manages on-screen status objects for the local player. These are a status bar that follows the
 * camera's current player, and one ability button per ability and target pair, which follows the
 * object registered through InitTarget. InitPlayer builds them and binds them to the player's
 * ability-target and recovering state, keeping those subscriptions in tails. Reset destroys every
 * child of anchor, which also holds the GoToButton objects, clears the lookups and ends the
 * subscriptions.
 */
namespace GameCore.UI.Map
{
    using System;
    using System.Collections.Generic;
    using GameCore.Common.Game.Abilities;
    using GameCore.Data;
    using GameCore.Data.MapObjects;
    using GameCore.UI.Common.Gizmos;
    using GameCore.UI.Map.Abilities;
    using GameCore.UI.Prefab;
    using Galvaro.Tools;
    using UnityEngine;

    public class PlayerStatusbarManager : MonoBehaviour
    {
        public Transform anchor;

        private UIStatusBarPlayer currentPlayerStatusBar;
        private UIFollowTarget currentPlayerStatusBarFollowComponent;
        private PlayerObject currentPlayer;
        private ConnectionCollector tails = new ConnectionCollector();

        private Dictionary<PlayerObject, GameObject> dictOfBars = new Dictionary<PlayerObject, GameObject>();
        private Dictionary<int, GameObject> dictOfTargets = new Dictionary<int, GameObject>();
        private Dictionary<string, UIAbilityButton> dictOfAbilities = new Dictionary<string, UIAbilityButton>();

        public static PlayerStatusbarManager inst
        {
            get
            {
                // Fetched from the UIMap panel on each access.
                return UIMap.inst.GetComponent<PlayerStatusbarManager>();
            }
        }

        public void Reset()
        {
            foreach (Transform obj in anchor)
            {
                Destroy(obj.gameObject);
            }

            dictOfBars.Clear();
            dictOfTargets.Clear();
            dictOfAbilities.Clear();

            currentPlayerStatusBar = null;
            tails.Dispose();
        }

        public void InitTarget(GameInstance target, GameObject gameObject)
        {
            // Dictionary.Add throws if the same instanceId is registered twice without a Reset in
            // between.
            dictOfTargets.Add(target.instanceId, gameObject);
        }

        /// <summary>
        /// Returns the cached button for the pair or creates it under anchor, following the object
        /// InitTarget registered for the target. That registration must come first or the lookup
        /// throws. Ability id 7 on instance 12 uses the key "7:12".
        /// </summary>
        private UIAbilityButton GetAbility(GameInstance target, BaseAbility ability)
        {
            var id = target.instanceId;
            // The key joins the ability id and instance id with a separator, so each pair gets its
            // own key.
            var str = ability.ability.id.ToString() + ":" + id;
            if (dictOfAbilities.ContainsKey(str))
                return dictOfAbilities[str];

            var go = NGUITools.AddChild(anchor.gameObject, PrefabCollection.GetPrefab<UIAbilityButton>());
            go.GetComponent<UIAbilityButton>().Init(target, ability);
            go.GetComponent<UIFollowTarget>().target = dictOfTargets[id].transform;
            go.GetComponent<UIFollowTarget>().enabled = true;
            dictOfAbilities.Add(str, go.GetComponent<UIAbilityButton>());
            return dictOfAbilities[str];
        }

        public void SetCurrentPlayer(PlayerObject player)
        {
            currentPlayer = player;
        }

        public void InitPlayer(PlayerObject player)
        {
            // Only the local player gets a status bar; any other player returns with no bindings.
            if (!player.isLocal)
                return;

            currentPlayerStatusBar = PrefabObject.InstantiatePrefab("ObjectStatusbarPlayer", anchor).GetComponent<UIStatusBarPlayer>();
            currentPlayerStatusBarFollowComponent = currentPlayerStatusBar.GetComponent<UIFollowTarget>();
            currentPlayerStatusBarFollowComponent.target = LevelController.instance.cameraController.currentPlayer.transform;
            currentPlayerStatusBarFollowComponent.enabled = true;

            currentPlayerStatusBar.Init();

            // Abilities with needsStatusObject get a button for each current target status. Those
            // with needsSelfStatusObject track whether this player is a target of that ability
            // type.
            player.PlayerAbilities.ForEachAbility((ability) =>
            {
                if (ability.needsStatusObject)
                {
                    foreach (var ts in ability.GetAllTargetStatuses())
                    {
                        GetAbility(ts.Target, ability);
                    }

                }

                if (ability.needsSelfStatusObject)
                {
                    Type abilityType = ability.GetType();
                    player.level.LevelAbilities.IsTargetOfAbility(abilityType, player).Bind(isTarget =>
                    {
                        // When targeted, the bar is set up for the ability and lifted 100 units
                        // while currentPlayer is locked, or kept at zero offset otherwise.
                        // SetCurrentPlayer must run before this fires with true.
                        currentPlayerStatusBar.IsTargetOfAbility.value = isTarget;
                        if (isTarget)
                        {
                            currentPlayerStatusBar.SetUpStatusForAbility(abilityType, player);
                            if (currentPlayer.isLocked.value)
                            {
                                currentPlayerStatusBarFollowComponent.offsetPosition = Vector3.up * 100;
                            }
                            else
                            {
                                currentPlayerStatusBarFollowComponent.offsetPosition = Vector3.up * 0; 
                            }
                        }
                    }).AddTo(tails);
                }
            });

            // Copies the recovering flag into the bar and sets up the recover status each time it
            // turns true.
            player.PlayerRecover.Recovering.Bind(recovering =>
            {
                currentPlayerStatusBar.IsRecovering.value = recovering;
                if (recovering)
                {
                    currentPlayerStatusBar.SetUpStatusForRecover(player);
                }
            }).AddTo(tails);
        }
    }
}
