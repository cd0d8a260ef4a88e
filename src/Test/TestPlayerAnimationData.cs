/*
 * Keeps a serialized list, edited in the inspector, that pairs each PlayerSpriteCollection value
 * with a sprite animation collection, and turns that list into a dictionary when asked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    [System.Serializable]
    public class TestPairNameSpriteCollectionData : ObveRio.Creator.Pair<PlayerSpriteCollection, ObveRio.Creator.SpriteAnimationCollectionData>
    {
        public TestPairNameSpriteCollectionData(PlayerSpriteCollection name, ObveRio.Creator.SpriteAnimationCollectionData collectionData) : base(name, collectionData) { }
    }

    [CreateAssetMenu(fileName = "PlayerAnimationData", menuName = "Linked Mask/Player/Player Animation Data")]
    public class TestPlayerAnimationData : ObveRio.Creator.SGScriptableObject
    {
        [SerializeField] private List<TestPairNameSpriteCollectionData> dataSpriteCollectionPair;

        public Dictionary<PlayerSpriteCollection, ObveRio.Creator.SpriteAnimationCollectionData> GetSpriteCollectionData()
        {
            // Every call builds a new dictionary, and ToDictionary throws if two list entries
            // share the same key.
            return dataSpriteCollectionPair.ToDictionary(pair => pair.Element1, pair => pair.Element2);
        }
    }
}
