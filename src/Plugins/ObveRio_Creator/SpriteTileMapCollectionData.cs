namespace ObveRio.Creator
{
	/// <summary>
	/// Separated from Sprite Animation Collection Data, to separate concerns and keep them simple.
	/// </summary>
	[UnityEngine.CreateAssetMenu(fileName = "SpriteTileMapData", menuName = "Creator/Sprite TileMap Data")]
	public class SpriteTileMapCollectionData : SGScriptableObject 
	{
	}
}
