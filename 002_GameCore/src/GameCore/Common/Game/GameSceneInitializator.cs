/*
 * Ready is true from this component's Start until it is destroyed, for other code to poll.
 */
using UnityEngine;

namespace GameCore.Common.Game
{
    public class GameSceneInitializator : MonoBehaviour
    {
        public static bool Ready { get; private set; }

        void Start()
        {
            Ready = true;
        }

        public void OnDestroy()
        {
            Ready = false;
        }
    }


}
