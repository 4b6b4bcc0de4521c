/*
 * Steers the local player by taps or clicks: on init it adds an InputController, and Update runs
 * the base logic only while a view exists.
 */
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Controller.Player
{
    public class PlayerTouchController : MoveController
    {
        protected override void AfterInit()
        {
            gameObject.AddComponent<InputController>();
        }

        protected override void Update()
        {
            if (ViewsController == null || ViewsController.CurrentView == null)
                return;

            base.Update();
        }
    }

    
}
