// Part of the stand-in for Katana's HttpListener server (not served): the OWIN response body, which sends the OWIN
// status and headers to HttpListener before the first byte is written.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin.Hosting
{
    internal sealed class ResponseBodyStream : Stream
    {
        private readonly HttpListenerResponse _response;
        private readonly IOwinResponse _owinResponse;

        public ResponseBodyStream(HttpListenerResponse response, IOwinResponse owinResponse)
        {
            _response = response;
            _owinResponse = owinResponse;
        }

        public bool HeadersSent { get; private set; }

        private void SendHeaders(bool complete)
        {
            if (HeadersSent)
                return;
            HeadersSent = true;
            _response.StatusCode = _owinResponse.StatusCode;
            if (_owinResponse.ReasonPhrase != null)
                _response.StatusDescription = _owinResponse.ReasonPhrase;
            if (complete)
                _response.ContentLength64 = 0;
            foreach (var header in _owinResponse.Headers)
            {
                var value = string.Join(",", header.Value);
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-length":
                        _response.ContentLength64 = long.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "content-type":
                        _response.ContentType = value;
                        break;
                    case "transfer-encoding":
                        _response.SendChunked = value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0;
                        break;
                    case "connection":
                        _response.KeepAlive = value.IndexOf("close", StringComparison.OrdinalIgnoreCase) < 0;
                        break;
                    case "server":
                    case "date":
                        break;
                    default:
                        foreach (var item in header.Value)
                            _response.Headers.Add(header.Key, item);
                        break;
                }
            }
        }

        /// <summary>Sends the headers if nothing was written (an empty body).</summary>
        public void Complete()
        {
            SendHeaders(true);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            SendHeaders(false);
            _response.OutputStream.Write(buffer, offset, count);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            SendHeaders(false);
            return _response.OutputStream.WriteAsync(buffer, offset, count, cancellationToken);
        }

        public override void Flush()
        {
            SendHeaders(false);
            _response.OutputStream.Flush();
        }

        /// <summary>
        /// Runs Flush inline and ignores the token, whereas the base Stream.FlushAsync returns a
        /// canceled task when the token is already canceled.
        /// </summary>
        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            Flush();
            return Task.CompletedTask;
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
