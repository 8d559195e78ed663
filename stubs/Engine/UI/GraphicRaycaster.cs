// Stand-in for the engine's UnityEngine.UI GraphicRaycaster: the component that lets a canvas receive pointer events
// (there is no pointer here; events are sent by calling the handlers).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
