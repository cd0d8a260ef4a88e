/*
 * Holds the sprites a data slot widget draws, as an asset edited in the Unity inspector and read
 * through get-only properties. Most images come as a dark and a highlight pair, and several are
 * lists of sprites rather than single ones. The asset has no logic of its own. It checks neither
 * that a pair is complete nor that matching dark and highlight lists have the same length, so any
 * code that picks a sprite by index must stay within both lists.
 */
using System.Collections.Generic;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
	/// <summary>
	/// CreateAssetMenu lets a designer make instances from the editor's Create menu, and each
	/// instance is a separate set of sprites.
	/// </summary>
	[CreateAssetMenu(fileName = "DataSlotWidgetSpriteData", menuName = "Linked Mask/Dialogs/Data Slot Widget Sprite Data")]
	public class DataSlotWidgetSpriteData : SGScriptableObject
	{
		[Header("Images")]
		
		[SerializeField] private Sprite darkDataSprite;
		[SerializeField] private Sprite highlightDataSprite;

		/// <summary>
		/// The properties below return these lists as the same objects, so a caller that adds or
		/// removes items changes the asset's own list.
		/// </summary>
		[SerializeField] private List<Sprite> darkDataNumberSprites;
		[SerializeField] private List<Sprite> highlightDataNumberSprites;

		[SerializeField] private Sprite darkBackgroundSprite;
		[SerializeField] private Sprite highlightBackgroundSprite;

		[SerializeField] private Sprite backgroundMoonShineSprite;
		
		[SerializeField] private Sprite rightColumnSprite;
		
		[SerializeField] private Sprite darkAsteriskSprite;
		[SerializeField] private Sprite highlightAsteriskSprite;

		[SerializeField] private Sprite castleSprite;

		[SerializeField] private List<Sprite> darkSwordsSprites;
		[SerializeField] private List<Sprite> highlightSwordsSprites;

		[SerializeField] private List<Sprite> darkMasksSprites;
		[SerializeField] private List<Sprite> highlightMasksSprites;

		[SerializeField] private Sprite darkSubTanksSprite;
		[SerializeField] private Sprite highlightSubTanksSprite;

		[SerializeField] private Sprite darkHearthSprite;
		[SerializeField] private Sprite highlightHearthSprite;

		public Sprite DarkDataSprite => darkDataSprite;

		public Sprite HighlightDataSprite => highlightDataSprite;


		public List<Sprite> DarkDataNumberSprites => darkDataNumberSprites;

		public List<Sprite> HighlightDataNumberSprites => highlightDataNumberSprites;

		public Sprite DarkBackgroundSprite => darkBackgroundSprite;

		public Sprite HighlightBackgroundSprite => highlightBackgroundSprite;

		public Sprite BackgroundMoonShineSprite => backgroundMoonShineSprite;

		public Sprite RightColumnSprite => rightColumnSprite;

		public Sprite DarkAsteriskSprite => darkAsteriskSprite;

		public Sprite HighlightAsteriskSprite => highlightAsteriskSprite;

		public Sprite CastleSprite => castleSprite;


		public List<Sprite> DarkSwordsSprites => darkSwordsSprites;

		public List<Sprite> HighlightSwordsSprites => highlightSwordsSprites;


		public List<Sprite> DarkMasksSprites => darkMasksSprites;

		public List<Sprite> HighlightMasksSprites => highlightMasksSprites;


		public Sprite DarkSubTanksSprite => darkSubTanksSprite;

		public Sprite HighlightSubTanksSprite => highlightSubTanksSprite;
		
		public Sprite DarkHearthSprite => darkHearthSprite;

		public Sprite HighlightHearthSprite => highlightHearthSprite;
	}
}
