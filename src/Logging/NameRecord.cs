/*
 * Record adding one text string to the inherited level and timestamp.
 */
namespace Logging
{
	internal sealed class NameRecord : RecordBase
	{
		private string text;

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
	}
}
