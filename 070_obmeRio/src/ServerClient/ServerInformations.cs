using System.Collections.Generic;

namespace obmeRio.ServerClient
{
	/// <summary>
	/// Server information
	/// </summary>
	public class ServerInformations
	{
		/// <summary>
		/// Maximum length of a model name
		/// </summary>
		public int MaximumModelNameLength { get; set; }

		/// <summary>
		/// Mximum length of the folder path
		/// </summary>
		public int MaximumFolderPathLength { get; set; }

		/// <summary>
		/// The list of the names of the available servers
		/// </summary>
		public List<string> Servers { get; set; }

		/// <summary>
		/// Server roles
		/// </summary>
		public List<ServerRoles> ServerRoles { get; set; }
	}
}
