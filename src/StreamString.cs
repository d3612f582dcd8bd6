using System.IO;
using System.Text;

namespace VOWHelper
{
    /// <summary>
    /// Reads and writes one length-prefixed UTF-8 message at a time over a stream, such as the
    /// helper's pipe.
    /// </summary>
    public class StreamString
    {
        private Stream ioStream;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
        }

        public string ReadString()
        {
            // BinaryReader reads the length prefix, then exactly that many bytes.
            return new BinaryReader(ioStream, Encoding.UTF8).ReadString();
        }

        public void WriteString(string outString)
        {
            // The writer is flushed, not disposed, because disposing it would close the stream.
            var writer = new BinaryWriter(ioStream, Encoding.UTF8);
            writer.Write(outString);
            writer.Flush();
        }
    }
}
