// Stand-in for UnityEngine.ContactFilter2D (Unity engine): which colliders a query may report.
namespace UnityEngine
{
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        // Every layer when useLayerMask is off.
        internal int LayerMaskOrAll
        {
            get { return useLayerMask ? layerMask.value : ~0; }
        }
    }
}
