/*
 * Frames relay messages on a stream. A header is a 4-byte length followed by that many bytes of
 * UTF-8 JSON. A body is a run of length-prefixed chunks ended by a zero length. Writers call
 * WriteHeaderAsync and then WriteBodyAsync, and readers mirror this with ReadHeaderAsync and
 * ReadBodyAsync. Only WriteBodyAsync flushes, so header and body leave together. Lengths are
 * written with BitConverter, so both ends must share its byte order.
 */
namespace ModPlusAPI.Web.Relay
{
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    internal static class RelayProtocol
    {
        /// <summary>
        /// Limits are 524,288 bytes per header, 268,435,456 bytes per body in total, and 65,536
        /// bytes per written chunk.
        /// </summary>
        private const int MaxHeaderBytes = 512 * 1024;
        private const long MaxBodyBytes = 256L * 1024 * 1024;
        private const int ChunkSize = 64 * 1024;

        public static async Task WriteHeaderAsync<T>(Stream stream, T header, CancellationToken cancellationToken)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(header));
            // Checked before anything is written, so an oversized header leaves the stream
            // untouched.
            if (bytes.Length > MaxHeaderBytes)
                throw new IOException("Заголовок сообщения превышает допустимый размер");

            // ConfigureAwait(false) throughout lets continuations resume on any thread, since
            // nothing here touches UI state.
            await WriteInt32Async(stream, bytes.Length, cancellationToken).ConfigureAwait(false);
            await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
        }

        public static async Task<T> ReadHeaderAsync<T>(Stream stream, CancellationToken cancellationToken)
        {
            var length = await ReadInt32Async(stream, cancellationToken).ConfigureAwait(false);
            // Zero is refused as well, since a serialized header is never empty. A negative length
            // from a corrupt prefix is also caught here, before any allocation.
            if (length <= 0 || length > MaxHeaderBytes)
                throw new IOException("Получен заголовок сообщения недопустимого размера");

            var bytes = await ReadExactAsync(stream, length, cancellationToken).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
        }

        public static async Task WriteBodyAsync(Stream stream, Stream body, CancellationToken cancellationToken)
        {
            if (body != null)
            {
                var buffer = new byte[ChunkSize];
                while (true)
                {
                    var read = await body.ReadAsync(buffer, 0, buffer.Length, cancellationToken)
                        .ConfigureAwait(false);
                    // A read of 0 from the body stream ends chunking. Every other read, even a
                    // short one, becomes its own frame.
                    if (read <= 0)
                        break;

                    await WriteInt32Async(stream, read, cancellationToken).ConfigureAwait(false);
                    await stream.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                }
            }

            // The zero terminator is written even for a null body, so an empty body is just four
            // zero bytes that ReadBodyAsync must still consume.
            await WriteInt32Async(stream, 0, cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        public static async Task<byte[]> ReadBodyAsync(Stream stream, CancellationToken cancellationToken)
        {
            using (var memoryStream = new MemoryStream())
            {
                while (true)
                {
                    var length = await ReadInt32Async(stream, cancellationToken).ConfigureAwait(false);
                    if (length == 0)
                        break;
                    // The running total is checked before the chunk is read. After 268,400,000
                    // bytes, a 65,536-byte frame would make 268,465,536, which is over the limit,
                    // so it throws without reading.
                    if (length < 0 || memoryStream.Length + length > MaxBodyBytes)
                        throw new IOException("Получено тело сообщения недопустимого размера");

                    var chunk = await ReadExactAsync(stream, length, cancellationToken).ConfigureAwait(false);
                    memoryStream.Write(chunk, 0, chunk.Length);
                }

                return memoryStream.ToArray();
            }
        }

        private static async Task WriteInt32Async(Stream stream, int value, CancellationToken cancellationToken)
        {
            var bytes = System.BitConverter.GetBytes(value);
            await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false);
        }

        private static async Task<int> ReadInt32Async(Stream stream, CancellationToken cancellationToken)
        {
            var bytes = await ReadExactAsync(stream, 4, cancellationToken).ConfigureAwait(false);
            return System.BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Stream.ReadAsync may return fewer bytes than asked, so this loops until count bytes have
        /// arrived. A read of 0 means the other side closed mid-message.
        /// </summary>
        private static async Task<byte[]> ReadExactAsync(Stream stream, int count, CancellationToken cancellationToken)
        {
            var buffer = new byte[count];
            var offset = 0;
            while (offset < count)
            {
                var read = await stream.ReadAsync(buffer, offset, count - offset, cancellationToken)
                    .ConfigureAwait(false);
                if (read <= 0)
                    throw new EndOfStreamException("Соединение с релеем закрыто до окончания передачи");

                offset += read;
            }

            return buffer;
        }
    }

    internal class RelayRequestHeader
    {
        public int Version { get; set; }

        public bool IsPing { get; set; }

        public string Operation { get; set; }

        public string RelativeUrl { get; set; }

        public bool HasBody { get; set; }
    }

    internal class RelayResponseHeader
    {
        public int Version { get; set; }

        public int StatusCode { get; set; }

        public string ContentType { get; set; }

        public string Error { get; set; }

        public bool HasBody { get; set; }
    }
}
