using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace obmeRio.ServerClient
{
	/// <summary>
	/// Sends the requests of the Revit Server REST service (http://ServerName/RevitServerAdminRESTService{version}/AdminRESTService.svc/)
	/// with the headers the service asks for: user name, machine name and an operation GUID.
	/// </summary>
	internal class RevitHttpClient : IRevitHttpClient
	{
		private static readonly HttpClient HttpClient = new HttpClient();

		public RevitHttpClient(string serverName, string serverVersion)
		{
			ServerName = serverName;
			ServerVersion = serverVersion;
		}

		public string ServerName { get; }

		public string ServerVersion { get; }

		public Task<HttpResponseMessage> Get(string requestUri, CancellationToken cancellationToken = default)
			=> Send(HttpMethod.Get, requestUri, cancellationToken);

		public Task<HttpResponseMessage> Put(string requestUri, CancellationToken cancellationToken = default)
			=> Send(HttpMethod.Put, requestUri, cancellationToken);

		public Task<HttpResponseMessage> Post(string requestUri, CancellationToken cancellationToken = default)
			=> Send(HttpMethod.Post, requestUri, cancellationToken);

		public Task<HttpResponseMessage> Delete(string requestUri, CancellationToken cancellationToken = default)
			=> Send(HttpMethod.Delete, requestUri, cancellationToken);

		private Task<HttpResponseMessage> Send(HttpMethod method, string requestUri, CancellationToken cancellationToken)
		{
			var uri = new Uri($"http://{ServerName}/RevitServerAdminRESTService{ServerVersion}/AdminRESTService.svc/{requestUri}");
			var request = new HttpRequestMessage(method, uri);

			// Header values are ASCII only, so the user name loses its accents
			request.Headers.Add("User-Name", Environment.UserName.ConvertToLatin());
			request.Headers.Add("User-Machine-Name", Environment.MachineName.ConvertToLatin());
			request.Headers.Add("Operation-GUID", Guid.NewGuid().ToString());
			return HttpClient.SendAsync(request, cancellationToken);
		}
	}
}
