/*
 * Leaf node of the server tree that wraps a RevitModel response. It has no children, so
 * GetChildren returns an already completed task holding an empty collection and makes no server
 * request.
 */
using obmeRio.ServerClient;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace obmeRio.RevitServer
{
	internal class RevitModelInfo : RevitServerInfo
	{
		public RevitModelInfo(IRevitServerClient revitServerClient)
			: base(revitServerClient)
		{
		}

		public RevitModel RevitModel => (RevitModel)RevitResponse;

		public override string Name => RevitModel?.Name;

		/// <summary>
		/// RevitContents is dereferenced without a check here, so it must be set before Path is
		/// read.
		/// </summary>
		public override string Path => PathCombine(RevitContents.Path, Name);

		protected override Task<ObservableCollection<RevitServerInfo>> GetChildren(
			CancellationToken cancellationToken = default)
		{
			return Task.FromResult(new ObservableCollection<RevitServerInfo>());
		}

		private static string PathCombine(string parentPath, string childName)
		{
			if (string.IsNullOrEmpty(parentPath))
				return childName;

			if (string.IsNullOrEmpty(childName))
				return parentPath;

			// For example, "level03.rvt" under "Project|partition2" becomes
			// "Project|partition2|level03.rvt".
			return parentPath + "|" + childName;
		}
	}
}
