// Stand-in for the Unity engine: UnityEngine.EventSystems, which the game imports without using a type from
// it; the namespace holds only the component that routes UI input, which does nothing here.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
