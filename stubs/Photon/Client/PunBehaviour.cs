// Replacement for Photon PUN 1 ("classic"): the MonoBehaviour bases of the Photon namespace. PUN calls
// its callbacks by name on every active MonoBehaviour; PunBehaviour has them as virtual methods.
namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
    }

    public class PunBehaviour : MonoBehaviour
    {
        /// <summary>Connected to the master server: on connect, and again after leaving a room.</summary>
        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        /// <summary>codeAndMsg: { short ErrorCode, string message }.</summary>
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
        }

        public virtual void OnLeftRoom()
        {
        }

        /// <summary>The connection was lost (it did not end by Disconnect).</summary>
        public virtual void OnConnectionFail(DisconnectCause cause)
        {
        }
    }
}
