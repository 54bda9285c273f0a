using System;

namespace obmeRio.ServerClient
{
	/// <summary>
	/// Builds the <see cref="IRevitServerClient"/> of one server
	/// </summary>
	public class RevitServerClientBuilder
	{
		private string _serverName;
		private string _serverVersion;
		private ISerializer _serializer;

		/// <summary>
		/// Server name (host, or host:port)
		/// </summary>
		public RevitServerClientBuilder SetServerName(string serverName)
		{
			_serverName = serverName;
			return this;
		}

		/// <summary>
		/// Revit version of the server (ex: "2024")
		/// </summary>
		public RevitServerClientBuilder SetServerVersion(string serverVersion)
		{
			_serverVersion = serverVersion;
			return this;
		}

		/// <summary>
		/// Serializer that reads the answers
		/// </summary>
		public RevitServerClientBuilder SetJsonSerializer(ISerializer serializer)
		{
			_serializer = serializer;
			return this;
		}

		/// <summary>
		/// Throws <see cref="ArgumentException"/> when the name or the version is empty or the serializer is not set.
		/// </summary>
		public IRevitServerClient Build()
		{
			if (string.IsNullOrWhiteSpace(_serverName))
				throw new ArgumentException("Server name is empty.", nameof(_serverName));
			if (string.IsNullOrWhiteSpace(_serverVersion))
				throw new ArgumentException("Server version is empty.", nameof(_serverVersion));
			if (_serializer == null)
				throw new ArgumentException("Serializer is not set.", nameof(_serializer));

			return new RevitServerClient(new RevitHttpClient(_serverName.Trim(), _serverVersion.Trim()), _serializer);
		}
	}
}
