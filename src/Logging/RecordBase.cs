namespace Logging
{
	/// <summary>
	/// Derived records hide these with new, so RecordBase references see only these fields.
	/// </summary>
	internal class RecordBase
	{
		private byte priority;

		private string label;

		public byte Priority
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

		public string Label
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
