namespace obmeRio.ServerClient
{
	/// <summary>
	/// Model locking information
	/// </summary>
	public class ModelLockInfo
	{
		/// <summary>
		/// Path of the locked model in the Revit Server storage
		/// </summary>
		public string ModelPath { get; set; }

		/// <summary>
		/// Lock options
		/// </summary>
		public ModelLockOptions ModelLockOptions { get; set; }

		/// <summary>
		/// Lock type
		/// </summary>
		public ModelLockTypes ModelLockType { get; set; }

		/// <summary>
		/// The name of the user who holds the lock
		/// </summary>
		public string UserName { get; set; }
	}
}
