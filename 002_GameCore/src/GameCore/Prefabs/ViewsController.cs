/*
 * Keeps one character view object per view type under a MoveController, creating each from its
 * prefab the first time it is needed and leaving only the current one active. ChangeView hides the
 * old view and drops its state bindings. It then binds the new view and registers its
 * CharacterController as the player's physics controller. Init must run first, since creating and
 * switching views read the controller it stores.
 */
using System;
using System.Collections.Generic;
using GameCore.Common.Game;
using GameCore.Common.Game.Controller;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.UI.Prefab;
using GameSimulation;
using UnityEngine;

namespace GameCore.Prefabs
{
    public class ViewsController : MonoBehaviour
    {
        private MoveController _controller;

        public View CurrentView { get; private set; }

        private View _defaultView;
        /// <summary>
        /// Falls back to Runner until Init has set a default.
        /// </summary>
        public CharacterViewTypes DefaultViewType { get { return _defaultView != null ? _defaultView.ViewType : CharacterViewTypes.Runner; } }

        [NonSerialized]
        private ConnectionCollector _currentViewConnections = new ConnectionCollector();

        private readonly List<View> _views = new List<View>();

        public void Init(MoveController controller, CharacterViewTypes defaultView, List<CharacterViewTypes> otherViews = null)
        {
            _controller = controller;

            // Extra views are created up front and hidden, so later switches reuse them.
            if (otherViews != null && otherViews.Count > 0)
                for (int i = 0, iMax = otherViews.Count; i < iMax; i++)
                    GetView(otherViews[i], controller.transform).GameObject.SetActive(false);
            
            _defaultView = GetView(defaultView, controller.transform);
            
            // The default view already exists by now, so ChangeView finds it instead of
            // instantiating it again.
            ChangeView(_defaultView.ViewType);
        }

        public View ChangeView(CharacterViewTypes viewType)
        {
            // Asking for the current type returns it unchanged without rebinding.
            if (CurrentView != null && CurrentView.ViewType == viewType)
                return CurrentView;

            if (CurrentView != null)
                ClearView(CurrentView);

            CurrentView = GetView(viewType, _controller.transform);
            
            ReinitializeView(CurrentView);

            return CurrentView;
        }

        /// <summary>
        /// Passes no parent, so this returns only views that already exist and null otherwise.
        /// </summary>
        public View GetView(CharacterViewTypes viewType)
        {
            return GetView(viewType, null);
        }

        /// <summary>
        /// Runs once per view when it is created. It adds the object to the level's destroy list,
        /// hooks animation to the player and feeds every child renderer to the transparency helper.
        /// It also gives a local player's CharacterController the local slope limit.
        /// </summary>
        private void InitView(View view)
        {
            LevelController.instance.toDestroy.Add(view.GameObject);
            if (_controller.playerObject.playerData.role == Role.Survivor)
            {
                var allExit = GameObject.FindGameObjectsWithTag("Exit");
                // Survivors walk through exit colliders.
                for (var i = 0; i < allExit.Length; i++)
                    Physics.IgnoreCollision(view.CharacterController, allExit[i].GetComponent<Collider>());

            }
            view.AnimationController.Init(_controller.playerObject);

            var renderers = view.GameObject.GetComponentsInChildren<Renderer>();
            for (var i = 0; i < renderers.Length; i++)
                _controller.TransparentObject.AddRenderer(renderers[i]);

            if(_controller.playerObject.isLocal)
                view.CharacterController.slopeLimit = MoveController.LOCAL_PLAYER_SLOPE_LIMIT;
        }

        private void ClearView(View view)
        {
            _currentViewConnections.Dispose();

            view.GameObject.SetActive(false);
        }

        private void ReinitializeView(View view)
        {
            // Rebinding is needed on every switch because ClearView disposed the previous
            // bindings.
            _controller.playerObject.state.Bind(val =>
            {
                // Collision is off while the player is dead.
                view.CharacterController.enabled = val != PlayerState.Dead;
            }).AddTo(_currentViewConnections);

            // Keyed by player instance id, so the newest view's controller replaces any earlier
            // one.
            if (!Level.PhysicsControllers.ContainsKey(_controller.playerObject.instanceId))
                Level.PhysicsControllers.Add(_controller.playerObject.instanceId, view.CharacterController);
            else
                Level.PhysicsControllers[_controller.playerObject.instanceId] = view.CharacterController;

            view.GameObject.SetActive(true);
        }

        private View GetView(CharacterViewTypes viewType, Transform parent = null)
        {
            var view = FindView(viewType);
            if (view != null)
                return view;

            // Without a parent nothing is instantiated.
            if (parent == null)
                return null;

            var newObj = PrefabObject.InstantiatePrefab(viewType.ToPrefabTag(), parent);
            
            view = new View { GameObject = newObj, ViewType = viewType };
            view.CharacterController = newObj.GetComponentInChildren<CharacterController>();
            view.AnimationController = newObj.GetComponentInChildren<AnimationController>();
            InitView(view);
            _views.Add(view);
            return view;
        }

        private View FindView(CharacterViewTypes type)
        {
            for (int i = 0, iMax = _views.Count; i < iMax; i++)
                if (_views[i].ViewType == type)
                    return _views[i];
            return null;
        }

        private View FindView(GameObject obj)
        {
            for (int i = 0, iMax = _views.Count; i < iMax; i++)
                if (_views[i].GameObject == obj)
                    return _views[i];
            return null;

        }

        public void SetPhysicalLayer(int layer)
        {
            // Covers every created view, hidden ones included, so a later switch keeps the layer.
            for (int i = 0, iMax = _views.Count; i < iMax; i++)
            {
                _views[i].CharacterController.gameObject.layer = layer;
            }
        }

        public void PlayDeadAnim()
        {
            // Plays on all created views, not just the current one.
            for (int i = 0, iMax = _views.Count; i < iMax; i++)
            {
                _views[i].AnimationController.PlayDeadAnim();
            }
        }

        private void OnDestroy()
        {
            _currentViewConnections.Dispose();
        }

        /// <summary>
        /// Bundles a view's root object with the controllers found in its children. Either
        /// controller is null if the prefab has none.
        /// </summary>
        [Serializable]
        public class View
        {
            public CharacterViewTypes ViewType;
            public GameObject GameObject;
            public AnimationController AnimationController;
            public CharacterController CharacterController;
        }
    }
}
