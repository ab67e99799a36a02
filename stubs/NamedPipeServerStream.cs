// Stand-in for System.IO.Pipes.NamedPipeServerStream, compiled into the service only when it is not
// built on Windows: Mono on Linux refuses PipeTransmissionMode.Message. It serves the pipe over a
// Unix socket at the path where Mono's NamedPipeClientStream connects, with only the members that
// the service calls.
using System.Net.Sockets;
using Mono.Unix;

namespace System.IO.Pipes
{
    public sealed class NamedPipeServerStream : Stream
    {
        private readonly string path;
        private readonly Socket listener;
        private NetworkStream connection;

        public NamedPipeServerStream(string pipeName, PipeDirection direction, int maxNumberOfServerInstances,
            PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize,
            PipeSecurity pipeSecurity)
        {
            this.path = Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);
            File.Delete(this.path);
            this.listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            this.listener.Bind(new UnixEndPoint(this.path));
            this.listener.Listen(maxNumberOfServerInstances);
        }

        public void WaitForConnection()
        {
            this.connection = new NetworkStream(this.listener.Accept(), true);
            // One instance: like a connected pipe, it takes no other client until a new one is made
            this.listener.Close();
            File.Delete(this.path);
        }

        public override bool CanRead { get { return true; } }

        public override bool CanWrite { get { return true; } }

        public override bool CanSeek { get { return false; } }

        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.connection.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.connection.Write(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.listener.Close();
                File.Delete(this.path);
                if (this.connection != null)
                {
                    this.connection.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
