namespace obmeRio.ServerClient
{
	/// <summary>
	/// A model in the folder contents
	/// </summary>
	public class RevitModel : RevitResponse
	{
		/// <summary>
		/// Model name (ex: "level03.rvt")
		/// </summary>
		public string Name { get; set; }
	}
}
