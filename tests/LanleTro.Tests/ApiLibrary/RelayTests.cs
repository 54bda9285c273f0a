/*
 * Tests the relay wire format and a full round trip. In the format, each message is a 4-byte
 * header length followed by the header, and the body follows as length-prefixed chunks that end
 * with a zero length. For the round trip, a task inside the test plays the relay: it serves one
 * request on the named pipe that RelayPipeClient connects to, and echoes back what it received.
 */
namespace LanleTro.Tests.ApiLibrary
{
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using ModPlusAPI.Web.Relay;
    using Xunit;

    public class RelayTests
    {
        [Fact]
        public async Task MessageIsFramedAsHeaderAndChunkedBody()
        {
            // The index is cast to byte, so values run 0 to 255 and wrap. 150 KB splits into
            // chunks of 64, 64 and 22 KB, then the zero terminator.
            var body = Enumerable.Range(0, 150 * 1024).Select(i => (byte)i).ToArray();
            using (var stream = new MemoryStream())
            {
                await RelayProtocol.WriteHeaderAsync(stream, new global::CyraVelDto.Relay.RelayRequestHeader { Version = 2, Operation = "Api:POST userinfo/GetInfo", HasBody = true }, CancellationToken.None);
                await RelayProtocol.WriteBodyAsync(stream, new MemoryStream(body), CancellationToken.None);

                // header length, header, then chunks of at most 64 KB and a zero length at the end
                var bytes = stream.ToArray();
                // BitConverter reads in machine byte order. The first chunk length sits 4 bytes
                // past the header, because the header itself follows its own 4-byte length prefix.
                var headerLength = System.BitConverter.ToInt32(bytes, 0);
                var firstChunk = System.BitConverter.ToInt32(bytes, 4 + headerLength);
                Assert.Equal(64 * 1024, firstChunk);
                Assert.Equal(0, System.BitConverter.ToInt32(bytes, bytes.Length - 4));

                // The stream is rewound so that the same bytes written above are read back and
                // compared.
                stream.Position = 0;
                var header = await RelayProtocol.ReadHeaderAsync<global::CyraVelDto.Relay.RelayRequestHeader>(stream, CancellationToken.None);
                Assert.Equal("Api:POST userinfo/GetInfo", header.Operation);
                Assert.True(header.HasBody);
                Assert.Equal(body, await RelayProtocol.ReadBodyAsync(stream, CancellationToken.None));
            }

            // The prefix announces 10 header bytes but only one follows, so the reader must throw
            // EndOfStreamException rather than parse a short header.
            using (var cut = new MemoryStream(new byte[] { 10, 0, 0, 0, (byte)'{' }))
            {
                await Assert.ThrowsAsync<EndOfStreamException>(() => RelayProtocol.ReadHeaderAsync<global::CyraVelDto.Relay.RelayRequestHeader>(cut, CancellationToken.None));
            }
        }

        [Fact]
        public async Task RequestGoesThroughThePipeAndTheAnswerComesBack()
        {
            // Only one server instance is allowed, and the name comes from LocalRelayContract, so
            // the client below can only reach this server.
            using (var server = new NamedPipeServerStream(LocalRelayContract.GetPipeName(), PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                // the relay side of the auto-update module: one request, one answer
                var relay = Task.Run(async () =>
                {
                    await server.WaitForConnectionAsync();
                    var header = await RelayProtocol.ReadHeaderAsync<global::CyraVelDto.Relay.RelayRequestHeader>(server, CancellationToken.None);
                    var requestBody = await RelayProtocol.ReadBodyAsync(server, CancellationToken.None);
                    await RelayProtocol.WriteHeaderAsync(server, new global::CyraVelDto.Relay.RelayResponseHeader
                    {
                        Version = LocalRelayContract.ProtocolVersion,
                        StatusCode = 201,
                        ContentType = "application/json"
                    }, CancellationToken.None);
                    // The answer echoes the operation, the relative URL and the request body
                    // length. For the 3-byte content and the query x=1, that gives operation
                    // "Api:POST userinfo/GetInfo", url "userinfo/GetInfo?x=1" and length 3.
                    var answer = $"{{\"operation\":\"{header.Operation}\",\"url\":\"{header.RelativeUrl}\",\"length\":{requestBody.Length}}}";
                    await RelayProtocol.WriteBodyAsync(server, new MemoryStream(Encoding.UTF8.GetBytes(answer)), CancellationToken.None);
                });

                // The descriptor is resolved from the URL without its query. The query still
                // reaches the relay through the request, as the url in the answer shows.
                Assert.True(RelayOperations.TryResolve(new System.Uri("https://api.lanletro.org/userinfo/GetInfo"), "POST", out var descriptor));
                var request = new HttpRequestMessage(HttpMethod.Post, "https://api.lanletro.org/userinfo/GetInfo?x=1")
                {
                    Content = new ByteArrayContent(new byte[] { 1, 2, 3 })
                };
                var response = await RelayPipeClient.SendAsync(request, descriptor, CancellationToken.None);
                // Awaiting the relay task surfaces any exception thrown on the server side before
                // the response is checked.
                await relay;

                // 201 is asserted rather than 200, so the relay's own status code must pass
                // through, along with its content type.
                Assert.Equal((HttpStatusCode)201, response.StatusCode);
                Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
                Assert.Equal("{\"operation\":\"Api:POST userinfo/GetInfo\",\"url\":\"userinfo/GetInfo?x=1\",\"length\":3}",
                    await response.Content.ReadAsStringAsync());
            }
        }
    }
}
