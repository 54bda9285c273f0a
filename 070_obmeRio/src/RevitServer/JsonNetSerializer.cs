/*
 * Implements ISerializer by passing the text straight to Json.NET's JsonConvert.DeserializeObject.
 */
using obmeRio.ServerClient;
using Newtonsoft.Json;

namespace obmeRio.RevitServer
{
	internal class JsonNetSerializer : ISerializer
	{
		public T Deserialize<T>(string text)
		{
			return JsonConvert.DeserializeObject<T>(text);
		}
	}
}
