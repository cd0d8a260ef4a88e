/*
 * Column label for Spreadsheet, fixed at construction and compared by reference.
 */
namespace ObveRio.Creator
{
	public class SpreadsheetHeader
	{
		private string label;

		public SpreadsheetHeader(string label)
		{
			this.label = label;
		}

		public string Label
		{
			get
			{
				return label;
			}
		}
	}
}
