/*
 * Shared base holding a byte level and a string timestamp, stored without validation.
 */
namespace Logging
{
	internal class RecordBase
	{
		private byte level;

		private string timestamp;

		public byte Level
		{
			get
			{
				return level;
			}
			set
			{
				level = value;
			}
		}

		public string Timestamp
		{
			get
			{
				return timestamp;
			}
			set
			{
				timestamp = value;
			}
		}
	}
}
