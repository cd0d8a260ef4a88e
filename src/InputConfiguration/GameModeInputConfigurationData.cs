/*
 * Turns an inspector list of game modes, each paired with a list of other game modes as its
 * categories, into a dictionary keyed by enum name with the category names as values.
 */
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.InputConfiguration
{
	[CreateAssetMenu(fileName = "MapCategoriesConfigurationData", menuName = "Linked Mask/Input/MapCategoriesConfigurationData")]
	public class GameModeInputConfigurationData : SGScriptableObject
	{
		[System.Serializable]
		private class MapCategoryConfigurationData
		{
			[SerializeField] private InputGameMode inputGameMode;
			[SerializeField] private List<InputGameMode> categories;

			public InputGameMode InputGameMode => inputGameMode;
			public IEnumerable<InputGameMode> Categories => categories;
		}
		
		[SerializeField] private List<MapCategoryConfigurationData> categoryConfigurations;

		public Dictionary<string, IEnumerable<string>> GetGameModeInputConfiguration()
		{
			// ToDictionary throws an ArgumentException if two entries share a game mode. The
			// values are lazy Select queries, so they read the lists only when enumerated.
			return categoryConfigurations.ToDictionary(
				mapCategoryConfigurationData => mapCategoryConfigurationData.InputGameMode.ToString(),
				mapCategoryConfigurationData => mapCategoryConfigurationData.Categories.Select(inputGameMode => inputGameMode.ToString()));
		}
	}
}
