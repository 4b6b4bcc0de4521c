/*
 * Attaches the movement component a character needs. The local player's character gets a touch or
 * joystick controller that matches the control setting. Other characters, and a local one with any
 * other control type, get RemoteController.
 */
using UnityEngine;
using GameCore.Common.Game.Controller.Player;
using GameCore.Common.Game.Controller.Remote;
using GameCore.Common;
using GameCore.Enums;

namespace GameCore.Common.Game.Controller
{
    public class MoveControllerFactory
    {
        public static MoveController Create(GameObject character, bool isMe)
        {
            if (isMe)
            {
                switch (GameCore.Common.SettingsController.instance.controlType)
                {
                    case ControlType.Touch:
                        return character.AddComponent<PlayerTouchController>();
                    case ControlType.Joystick:
                        return character.AddComponent<PlayerJoystickController>();
                }
            }
            return character.AddComponent<RemoteController>();
        }
    }
}
