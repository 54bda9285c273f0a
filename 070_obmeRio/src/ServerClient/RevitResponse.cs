namespace obmeRio.ServerClient
{
	/// <summary>
	/// Response for commands create, rename, move, copy, synchronize with central, etc.
	/// </summary>
	public class RevitResponse
	{
		/// <summary>
		/// Returns the context string. Used in LockModelRequest, ReleaseModelRequest and StatusRequest.
		/// </summary>
		public string LockContext { get; set; }

		/// <summary>
		/// Lock target state.
		/// </summary>
		public LockState LockState { get; set; }

		/// <summary>
		/// The object containing the model locking information.
		/// </summary>
		public ModelLockInfo ModelLockInfo { get; set; }
	}
}
