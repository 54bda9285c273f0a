/*
 * Folder node of the server tree that wraps a RevitFolder response. Its Path drives loading its
 * children: GetChildren requests the contents at that path and passes them to the base GetChildren
 * overload, which turns them into nodes.
 */
using obmeRio.ServerClient;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace obmeRio.RevitServer
{
	internal class RevitFolderInfo : RevitServerInfo
	{
		public RevitFolderInfo(IRevitServerClient revitServerClient)
			: base(revitServerClient)
		{
		}

		public RevitFolder RevitFolder => (RevitFolder)RevitResponse;

		public override string Name => RevitFolder?.Name;

		public override string Path => PathCombine(RevitContents?.Path, Name);

		protected override async Task<ObservableCollection<RevitServerInfo>> GetChildren(
			CancellationToken cancellationToken = default)
		{
			var contents = await RevitServerClient.GetContentsAsync(Path, cancellationToken);
			return GetChildren(contents);
		}

		private static string PathCombine(string parentPath, string childName)
		{
			// A missing parent path, as for a top-level folder, leaves just the name.
			if (string.IsNullOrEmpty(parentPath))
				return childName;

			if (string.IsNullOrEmpty(childName))
				return parentPath;

			// For example, parent "Project" and name "Archive" give "Project|Archive", the
			// pipe-separated form used for server paths.
			return parentPath + "|" + childName;
		}
	}
}
