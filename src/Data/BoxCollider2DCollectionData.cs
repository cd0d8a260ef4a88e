/*
 * An asset holding three pixel-perfect box collider data entries, one each for checkpoint areas,
 * numeric boundaries and death pits, exposed through read-only properties. It derives from
 * Settings of its own type, and the editor's create menu can make it.
 */
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Data
{
    [CreateAssetMenu(fileName = "BoxCollider2DCollectionData", menuName = "Linked Mask/Data/BoxCollider2D Collection Data")]
    public class BoxCollider2DCollectionData : Settings<BoxCollider2DCollectionData>
    {
        [SerializeField]
        private PixelPerfectBoxCollider2DData checkpointArea;
        [SerializeField]
        private PixelPerfectBoxCollider2DData numericBoundaries;
        [SerializeField]
        private PixelPerfectBoxCollider2DData deathPit;

        // Properties:
        public PixelPerfectBoxCollider2DData CheckpointArea
        {
            get { return checkpointArea; }
        }

        public PixelPerfectBoxCollider2DData NumericBoundaries
        {
            get { return numericBoundaries; }
        }

        public PixelPerfectBoxCollider2DData DeathPit
        {
            get { return deathPit; }
        }
    }
}
