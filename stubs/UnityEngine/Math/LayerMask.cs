// Stand-in for UnityEngine.LayerMask (Unity engine): a bit per layer.
namespace UnityEngine
{
    /// <summary>
    /// This stub lacks Unity's GetMask, NameToLayer and LayerToName.
    /// </summary>
    public struct LayerMask
    {
        private int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask layerMask)
        {
            return layerMask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask layerMask;
            layerMask.mask = intVal;
            return layerMask;
        }
    }
}
