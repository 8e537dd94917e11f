using System;
using System.IO;
using System.Text;

namespace Calranex.Utility
{
    /// <summary>
    /// Reads the RIFF header of a WAV file.
    /// </summary>
    public class clsWaveProcessor
    {
        /// <summary>
        /// True when pPath is a RIFF WAVE file with a format chunk before its data chunk.
        /// </summary>
        public bool WaveHeaderIN(string pPath)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(pPath)))
                {
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                        return false;
                    reader.ReadInt32();
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                        return false;
                    bool hasFormat = false;
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                    {
                        string chunkId = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        uint chunkSize = reader.ReadUInt32();
                        if (chunkId == "data")
                            return hasFormat;
                        if (chunkId == "fmt ")
                            hasFormat = chunkSize >= 16;
                        reader.BaseStream.Seek(chunkSize + (chunkSize & 1), SeekOrigin.Current);
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
