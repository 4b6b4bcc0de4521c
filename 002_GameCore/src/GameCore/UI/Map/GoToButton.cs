/*
 * Creates a button that follows a drop on screen and, when clicked, sends the drop's position as
 * movement input to the local character. Each button destroys itself once its drop or view is
 * gone.
 */
namespace GameCore.UI.Map
{
    using GameCore.Common.AudioSystem;
    using GameCore.Common.Game.Controller;
    using GameCore.Data;
    using GameCore.UI.Common.Gizmos;
    using GameCore.UI.Prefab;
    using UnityEngine;

    public class GoToButton : MonoBehaviour
    {
        public static MoveController controller;

        [System.NonSerialized]
        public DropObject drop;
        [System.NonSerialized]
        public DropView dropView;
        float lastTime;

        /// <summary>
        /// Plays a click sound and passes drop.position.value to the local character's
        /// PlayerMovement.Input; a null drop makes the click do nothing.
        /// </summary>
        void OnClick()
        {
            if (this.drop == null)
                return;

            AudioManager.Play("menu_click");
            var mover = LevelController.instance.characterController;
            mover.playerObject.PlayerMovement.Input(drop.position.value);
        }

        void Update()
        {
            // Unity's overloaded null check also treats a destroyed DropView as null here.
            if (this.drop == null || dropView == null)
            {
                Destroy(this.gameObject);
            }
        }

        public static void Init(DropObject d, DropView dv)
        {
            GameObject go = PrefabObject.InstantiatePrefab("ObjectMoveToButton", PlayerStatusbarManager.inst.anchor);
            go.GetComponent<GoToButton>().drop = d;
            go.GetComponent<GoToButton>().dropView = dv;
            go.GetComponent<UIFollowTarget>().target = dv.transform;
            go.GetComponent<UIFollowTarget>().enabled = true;
            go.SetActiveSafe(true);
        }
    }
}
