namespace obmeRio.ServerClient
{
	/// <summary>
	/// A folder in the folder contents
	/// </summary>
	public class RevitFolder : RevitResponse
	{
		/// <summary>
		/// Folder name
		/// </summary>
		public string Name { get; set; }
	}
}
