using System.IO;
using NAudio.Wave;

namespace WaveReaderDLL
{
    /// <summary>
    /// Reads a PCM wave file from a stream: its format, its length in seconds and, for each channel,
    /// the sample values in order (Data[0] is the first channel). NAudio's WaveFileReader parses it.
    /// </summary>
    public class WaveReader
    {
        public int SampleRate { get; private set; }
        public int AverageBytesPerSecond { get; private set; }
        public int NumberOfChannels { get; private set; }
        public double TimeLength { get; private set; }
        public int[][] Data { get; private set; }

        public WaveReader(Stream stream)
        {
            var reader = new WaveFileReader(stream);
            WaveFormat format = reader.WaveFormat;
            SampleRate = format.SampleRate;
            AverageBytesPerSecond = format.AverageBytesPerSecond;
            NumberOfChannels = format.Channels;
            TimeLength = reader.TotalTime.TotalSeconds;

            byte[] bytes = new byte[reader.Length];
            int read = reader.Read(bytes, 0, bytes.Length);
            int bytesPerSample = format.BitsPerSample / 8;
            int frames = read / format.BlockAlign;
            Data = new int[NumberOfChannels][];
            for (int channel = 0; channel < NumberOfChannels; channel++)
            {
                Data[channel] = new int[frames];
                for (int frame = 0; frame < frames; frame++)
                {
                    int offset = frame * format.BlockAlign + channel * bytesPerSample;
                    Data[channel][frame] = ReadSample(bytes, offset, bytesPerSample);
                }
            }
        }

        // 8-bit samples are unsigned around 128; wider ones are signed little-endian.
        private static int ReadSample(byte[] bytes, int offset, int size)
        {
            if (size == 1)
                return bytes[offset] - 128;
            int value = 0;
            for (int i = 0; i < size; i++)
                value |= bytes[offset + i] << (8 * i);
            int unused = 32 - 8 * size;
            return (value << unused) >> unused;
        }
    }
}
