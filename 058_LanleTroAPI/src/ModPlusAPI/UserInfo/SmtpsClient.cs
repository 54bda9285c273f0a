namespace ModPlusAPI.UserInfo
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// Отправка письма по SMTP через соединение, защищенное сразу (SMTPS, порт 465), которое не
    /// поддерживает <see cref="SmtpClient"/>
    /// </summary>
    internal sealed class SmtpsClient : IDisposable
    {
        private readonly string _host;
        private readonly int _port;
        private readonly Action<string> _log;
        private TcpClient _tcpClient;
        private SslStream _stream;
        private StreamReader _reader;

        /// <param name="host">Сервер</param>
        /// <param name="port">Порт</param>
        /// <param name="log">Действие для вывода диалога с сервером</param>
        public SmtpsClient(string host, int port, Action<string> log)
        {
            _host = host;
            _port = port;
            _log = log ?? (_ => { });
        }

        public async Task ConnectAsync()
        {
            _tcpClient = new TcpClient();
            await _tcpClient.ConnectAsync(_host, _port);
            _stream = new SslStream(_tcpClient.GetStream());
            await _stream.AuthenticateAsClientAsync(_host);
            _reader = new StreamReader(_stream, Encoding.ASCII);
            await ReadReplyAsync(220);
            await CommandAsync("EHLO " + Environment.MachineName, 250);
        }

        public async Task AuthenticateAsync(string userName, string password)
        {
            await CommandAsync("AUTH LOGIN", 334);
            await CommandAsync(Convert.ToBase64String(Encoding.UTF8.GetBytes(userName)), 334);
            await CommandAsync(Convert.ToBase64String(Encoding.UTF8.GetBytes(password)), 235);
        }

        public async Task SendAsync(MailMessage message)
        {
            await CommandAsync($"MAIL FROM:<{message.From.Address}>", 250);
            foreach (var to in message.To)
                await CommandAsync($"RCPT TO:<{to.Address}>", 250);
            await CommandAsync("DATA", 354);
            await WriteAsync(BuildMessage(message) + "\r\n.\r\n");
            await ReadReplyAsync(250);
        }

        public async Task QuitAsync() => await CommandAsync("QUIT", 221);

        public void Dispose()
        {
            _reader?.Dispose();
            _stream?.Dispose();
            _tcpClient?.Dispose();
        }

        /// <summary>
        /// A MIME message: the text body and each attachment as a Base64 part. Lines of the body
        /// that start with a dot are doubled, as SMTP requires.
        /// </summary>
        private static string BuildMessage(MailMessage message)
        {
            var boundary = "----=" + Guid.NewGuid().ToString("N");
            var sb = new StringBuilder();
            sb.Append("From: ").Append(message.From).Append("\r\n");
            sb.Append("To: ").Append(string.Join(", ", message.To.Select(t => t.ToString()))).Append("\r\n");
            sb.Append("Subject: =?utf-8?B?").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(message.Subject ?? string.Empty))).Append("?=\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            sb.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            sb.Append("--").Append(boundary).Append("\r\n");
            sb.Append("Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n");
            sb.Append(ToBase64Lines(Encoding.UTF8.GetBytes(message.Body ?? string.Empty)));
            foreach (var attachment in message.Attachments)
            {
                using (var memoryStream = new MemoryStream())
                {
                    attachment.ContentStream.CopyTo(memoryStream);
                    sb.Append("--").Append(boundary).Append("\r\n");
                    sb.Append("Content-Type: application/octet-stream; name=\"").Append(attachment.Name).Append("\"\r\n");
                    sb.Append("Content-Transfer-Encoding: base64\r\n");
                    sb.Append("Content-Disposition: attachment; filename=\"").Append(attachment.Name).Append("\"\r\n\r\n");
                    sb.Append(ToBase64Lines(memoryStream.ToArray()));
                }
            }

            sb.Append("--").Append(boundary).Append("--");
            return sb.ToString().Replace("\r\n.", "\r\n..");
        }

        private static string ToBase64Lines(byte[] bytes)
        {
            var base64 = Convert.ToBase64String(bytes);
            var sb = new StringBuilder();
            for (var i = 0; i < base64.Length; i += 76)
                sb.Append(base64, i, Math.Min(76, base64.Length - i)).Append("\r\n");
            return sb.ToString();
        }

        private async Task CommandAsync(string command, int expectedCode)
        {
            await WriteAsync(command + "\r\n");
            await ReadReplyAsync(expectedCode);
        }

        private async Task WriteAsync(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            await _stream.WriteAsync(bytes, 0, bytes.Length);
            await _stream.FlushAsync();
        }

        /// <summary>
        /// A reply may span several lines ("250-..."); the last one has a space after the code.
        /// </summary>
        private async Task ReadReplyAsync(int expectedCode)
        {
            string line;
            do
            {
                line = await _reader.ReadLineAsync() ?? throw new IOException("SMTP server closed the connection");
                _log(line);
            }
            while (line.Length > 3 && line[3] == '-');

            if (!line.StartsWith(expectedCode.ToString()))
                throw new SmtpException(line);
        }
    }
}
