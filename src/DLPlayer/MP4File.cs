/*
 * Detects an MP4 file by checking the header bytes at the current stream position without moving
 * it.
 */
using System.IO;

namespace DLPlayer
{
    public static class MP4File
    {
        public static bool IsMP4File(Stream stream)
        {
            // A non-seekable stream is always reported as not MP4, because the read could not be
            // undone.
            if (stream.CanSeek)
            {
                var start_pos = stream.Position;
                
                var buffer = new byte[8];
                var length = stream.Read(buffer, 0, buffer.Length);

                // The position is restored before the test, so a caller can pass the same stream
                // on to another reader.
                stream.Seek(start_pos, SeekOrigin.Begin);

                // Bytes 0–2 must be zero and bytes 4–7 must match the fixed signature. Byte 3 is
                // not checked, and a stream shorter than 8 bytes fails.
                if (length >= 8
                    && buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0
                    && buffer[4] == 0x66 && buffer[5] == 0x74 && buffer[6] == 0x79 && buffer[7] == 0x70)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
