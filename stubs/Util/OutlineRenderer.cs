// Stand-in for the outline-renderer asset's Util.OutlineRenderer (keeps its settings, draws nothing).
using UnityEngine;

namespace Util
{
    public class OutlineRenderer : MonoBehaviour
    {
        public Color OutlineColor = Color.white;
        public LayerMask layerMask;
    }
}
