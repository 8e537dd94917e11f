// Stand-in for wavcat.exe (outside tool): "wavcat in1.wav [in2.wav ...] out.wav" joins the inputs' sound (one PCM format) into out.wav.
using System;
using System.IO;
using System.Linq;
using System.Text;

static class WavCat
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: wavcat in1.wav [in2.wav ...] out.wav");
            return 1;
        }
        byte[] format = null;
        var sound = new MemoryStream();
        foreach (string input in args.Take(args.Length - 1))
        {
            byte[] inputFormat, inputSound;
            if (!ReadWav(input, out inputFormat, out inputSound))
            {
                Console.Error.WriteLine("not a WAV file: " + input);
                return 1;
            }
            if (format != null && !format.Take(16).SequenceEqual(inputFormat.Take(16)))
            {
                Console.Error.WriteLine("WAV format differs from the first file's: " + input);
                return 1;
            }
            format = format ?? inputFormat;
            sound.Write(inputSound, 0, inputSound.Length);
        }
        using (var writer = new BinaryWriter(File.Create(args[args.Length - 1])))
        {
            long soundLength = sound.Length;
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write((uint)(4 + 8 + format.Length + (format.Length & 1) + 8 + soundLength + (soundLength & 1)));
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(format.Length);
            writer.Write(format);
            if ((format.Length & 1) == 1)
                writer.Write((byte)0);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write((uint)soundLength);
            sound.WriteTo(writer.BaseStream);
            if ((soundLength & 1) == 1)
                writer.Write((byte)0);
        }
        return 0;
    }

    static bool ReadWav(string path, out byte[] format, out byte[] sound)
    {
        format = sound = null;
        try
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                    return false;
                reader.ReadUInt32();
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                    return false;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string chunkId = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    uint chunkSize = reader.ReadUInt32();
                    if (chunkId == "fmt ")
                        format = reader.ReadBytes((int)chunkSize);
                    else if (chunkId == "data")
                        sound = reader.ReadBytes((int)chunkSize);
                    else
                        reader.BaseStream.Seek(chunkSize, SeekOrigin.Current);
                    if ((chunkSize & 1) == 1)
                        reader.BaseStream.Seek(1, SeekOrigin.Current);
                }
            }
        }
        catch (Exception)
        {
            return false;
        }
        return format != null && format.Length >= 16 && sound != null;
    }
}
