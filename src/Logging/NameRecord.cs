namespace Logging
{
	internal sealed class NameRecord : RecordBase
	{
		private string priority;

		/// <summary>
		/// Hides the base byte Priority; Label still comes from RecordBase.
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
	}
}
