/*
 * Record pairing a path string with a byte array, alongside the inherited level and timestamp.
 */
namespace Logging
{
	internal sealed class DataRecord : RecordBase
	{
		private string path;

		private byte[] data;

		public string Path
		{
			get
			{
				return path;
			}
			set
			{
				path = value;
			}
		}

		public byte[] Data
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
			}
		}
	}
}
