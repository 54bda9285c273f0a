using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace obmeRio.ServerClient
{
	/// <summary>
	/// Reads the answers of the Revit Server REST service through the serializer.
	/// </summary>
	internal class RevitServerClient : IRevitServerClient
	{
		private readonly IRevitHttpClient _httpClient;
		private readonly ISerializer _serializer;

		public RevitServerClient(IRevitHttpClient httpClient, ISerializer serializer)
		{
			_httpClient = httpClient;
			_serializer = serializer;
		}

		public string ServerName => _httpClient.ServerName;

		public async Task<RevitContents> GetContentsAsync(string path, CancellationToken cancellationToken = default)
		{
			var contents = await GetAsync<RevitContents>(path, "contents", cancellationToken).ConfigureAwait(false);
			if (contents != null)
			{
				// The contents keep the path they were asked for, so the tree joins its children's paths to it.
				contents.Path = path ?? string.Empty;
			}

			return contents;
		}

		public Task<ModelInfo> GetModelInfo(string path, CancellationToken cancellationToken = default)
		{
			return GetAsync<ModelInfo>(path, "modelInfo", cancellationToken);
		}

		/// <summary>
		/// An answer other than success throws <see cref="HttpRequestException"/>.
		/// </summary>
		private async Task<T> GetAsync<T>(string path, string command, CancellationToken cancellationToken)
		{
			// The root folder is "|" in the service's addresses.
			var requestPath = string.IsNullOrEmpty(path) ? "|" : path;
			using (var response = await _httpClient.Get(requestPath + "/" + command, cancellationToken).ConfigureAwait(false))
			{
				response.EnsureSuccessStatusCode();
				var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
				return _serializer.Deserialize<T>(text);
			}
		}
	}
}
