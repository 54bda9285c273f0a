using System.Threading;
using System.Threading.Tasks;

namespace obmeRio.ServerClient
{
	/// <summary>
	/// Client of the Revit Server REST service. Paths are storage paths with parts joined by '|'
	/// (ex: "Project|partition2|level03.rvt"); an empty path is the root folder.
	/// </summary>
	public interface IRevitServerClient
	{
		/// <summary>
		/// Server name
		/// </summary>
		string ServerName { get; }

		/// <summary>
		/// Folders and models of the folder
		/// </summary>
		/// <param name="path">Folder path</param>
		/// <param name="cancellationToken">Cancellation token</param>
		Task<RevitContents> GetContentsAsync(string path, CancellationToken cancellationToken = default);

		/// <summary>
		/// Information of the model
		/// </summary>
		/// <param name="path">Model path</param>
		/// <param name="cancellationToken">Cancellation token</param>
		Task<ModelInfo> GetModelInfo(string path, CancellationToken cancellationToken = default);
	}
}
