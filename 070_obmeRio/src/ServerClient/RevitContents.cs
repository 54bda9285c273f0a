using System.Collections.Generic;

namespace obmeRio.ServerClient
{
	/// <summary>
	/// Contents of a Revit Server folder: its subfolders and models
	/// </summary>
	public class RevitContents : RevitResponse
	{
		/// <summary>
		/// Path of the folder in the Revit Server storage, parts joined with '|' (empty for the root)
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Subfolders
		/// </summary>
		public List<RevitFolder> Folders { get; set; }

		/// <summary>
		/// Models
		/// </summary>
		public List<RevitModel> Models { get; set; }
	}
}
