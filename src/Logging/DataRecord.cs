namespace Logging
{
	internal sealed class DataRecord : RecordBase
	{
		private string priority;

		private byte[] label;

		/// <summary>
		/// Separate from the base byte Priority; a RecordBase-typed reference never sees this
		/// value.
		/// </summary>
		public new string Priority
		{
			get
			{
				return priority;
			}
			set
			{
				priority = value;
			}
		}

		public new byte[] Label
		{
			get
			{
				return label;
			}
			set
			{
				label = value;
			}
		}
	}
}
