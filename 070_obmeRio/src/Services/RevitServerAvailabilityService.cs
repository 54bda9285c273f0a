/*
 * Reports whether a server model path points to an existing model, through a lazily created
 * process-wide instance. Each answer, positive or negative, is cached per path without regard to
 * case for five seconds. After that the entry is dropped and a new blocking request with a
 * three-second timeout is made. Any failure of that request counts as unavailable.
 */
using obmeRio.Helpers;
using obmeRio.RevitServer;
using obmeRio.ServerClient;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace obmeRio.Services
{
	/// <summary>
	/// Cached availability check for Revit Server models.
	/// </summary>
	internal sealed class RevitServerAvailabilityService : IDisposable
	{
		private static readonly Lazy<RevitServerAvailabilityService> _instance =
			new Lazy<RevitServerAvailabilityService>(() => new RevitServerAvailabilityService());

		private readonly ConcurrentDictionary<string, DateTime> _availableCache =
			new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

		private readonly ConcurrentDictionary<string, DateTime> _unavailableCache =
			new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

		private readonly TimeSpan _cacheTtl = TimeSpan.FromSeconds(5);

		public static RevitServerAvailabilityService Instance => _instance.Value;

		public bool IsModelAvailable(string serverPath)
		{
			if (!RevitServerPathHelper.IsServerPath(serverPath))
				return false;

			// A positive entry younger than the TTL wins, and an expired one is removed before the
			// negative cache is checked.
			if (_availableCache.TryGetValue(serverPath, out var availableAt))
			{
				if (DateTime.UtcNow - availableAt < _cacheTtl)
					return true;

				_availableCache.TryRemove(serverPath, out _);
			}

			if (_unavailableCache.TryGetValue(serverPath, out var unavailableAt))
			{
				if (DateTime.UtcNow - unavailableAt < _cacheTtl)
					return false;

				_unavailableCache.TryRemove(serverPath, out _);
			}

			// Both caches missed or had expired, so the server is queried and the result is
			// timestamped in the matching cache.
			var isAvailable = CheckModelExistsSync(serverPath);
			if (isAvailable)
				_availableCache[serverPath] = DateTime.UtcNow;
			else
				_unavailableCache[serverPath] = DateTime.UtcNow;

			return isAvailable;
		}

		private static bool CheckModelExistsSync(string serverPath)
		{
			var serverName = RevitServerPathHelper.ExtractServerName(serverPath);
			var localPath = RevitServerPathHelper.ExtractLocalPath(serverPath);

			if (string.IsNullOrEmpty(serverName) || string.IsNullOrEmpty(localPath))
				return false;

			// For example, "Project/level03.rvt" becomes "Project|level03.rvt".
			var serverModelPath = localPath.Replace('/', '|');
			var serverVersion = "2024";
			// A new client is built for each check that the cache does not answer.
			var client = new RevitServerClientBuilder()
				.SetServerName(serverName)
				.SetServerVersion(serverVersion)
				.SetJsonSerializer(new JsonNetSerializer())
				.Build();

			// If the three seconds run out, the request is cancelled and the resulting exception
			// is reported as unavailable.
			using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(3)))
			{
				try
				{
					var task = Task.Run(async () =>
					{
						return await client.GetModelInfo(serverModelPath, cts.Token)
							.ConfigureAwait(false);
					}, cts.Token);

					// Blocks the calling thread until the request finishes or is cancelled, and
					// the call runs on the thread pool.
					var modelInfo = task.GetAwaiter().GetResult();
					// A null result or an empty GUID means there is no model at that path.
					return modelInfo != null && modelInfo.ModelGUID != Guid.Empty;
				}
				catch (HttpRequestException)
				{
					return false;
				}
				catch (TaskCanceledException)
				{
					return false;
				}
				catch (ArgumentException)
				{
					return false;
				}
				catch (Exception)
				{
					// Every other exception also maps to false, so a failed check never throws out
					// of this method.
					return false;
				}
			}
		}

		public void Dispose()
		{
			// Only empties the caches, and the instance stays usable afterwards.
			_availableCache.Clear();
			_unavailableCache.Clear();
		}
	}
}
