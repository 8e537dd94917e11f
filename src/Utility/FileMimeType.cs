using System;
using System.IO;
using System.Linq;

namespace Calranex.Utility
{
    /// <summary>
    /// Tells a file's MIME type from its content.
    /// </summary>
    public static class FileMimeType
    {
        /// <summary>
        /// "audio/wav" for a RIFF WAVE file, "text/plain" for text, otherwise "application/octet-stream".
        /// </summary>
        public static string GetMimeFromFile(string pPathToFile)
        {
            if (new clsWaveProcessor().WaveHeaderIN(pPathToFile))
                return "audio/wav";
            try
            {
                byte[] head = new byte[512];
                int count;
                using (var stream = File.OpenRead(pPathToFile))
                    count = stream.Read(head, 0, head.Length);
                if (head.Take(count).All(b => b >= 0x20 || b == '\t' || b == '\r' || b == '\n'))
                    return "text/plain";
            }
            catch (Exception ex)
            {
                Logger.Log($"(warning) reading file in GetMimeFromFile on FileMimeType.cs. Path={pPathToFile}, error={ex.Message}");
            }
            return "application/octet-stream";
        }
    }
}
