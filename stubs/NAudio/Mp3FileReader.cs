// Stand-in for NAudio's Mp3FileReader: NAudio.Core's Mp3FileReaderBase with its frames decoded by NLayer (ACM is missing here), giving 32-bit float samples.
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : Mp3FileReaderBase
    {
        public Mp3FileReader(Stream inputStream) : base(inputStream, format => new NLayerFrameDecompressor(format))
        {
        }
    }

    class NLayerFrameDecompressor : IMp3FrameDecompressor
    {
        readonly MpegFrameDecoder decoder = new MpegFrameDecoder();
        readonly FrameBits frame = new FrameBits();

        public NLayerFrameDecompressor(WaveFormat mp3Format)
        {
            // Output is float, while NAudio's own Mp3FileReader decodes through ACM to 16-bit PCM,
            // so each sample takes four bytes instead of two.
            OutputFormat = WaveFormat.CreateIeeeFloatWaveFormat(mp3Format.SampleRate, mp3Format.Channels);
        }

        public WaveFormat OutputFormat { get; }

        public int DecompressFrame(Mp3Frame mp3Frame, byte[] dest, int destOffset)
        {
            frame.Use(mp3Frame);
            return decoder.DecodeFrame(frame, dest, destOffset);
        }

        public void Reset()
        {
            decoder.Reset();
        }

        public void Dispose()
        {
        }
    }

    // Presents an NAudio frame to NLayer: its header fields, and its data bits after the header and CRC, first bit highest.
    class FrameBits : IMpegFrame
    {
        Mp3Frame mp3;
        int bitPosition;

        public void Use(Mp3Frame frame)
        {
            mp3 = frame;
            Reset();
        }

        public int SampleRate => mp3.SampleRate;
        public int SampleRateIndex => (mp3.RawData[2] >> 2) & 3;
        public int FrameLength => mp3.FrameLength;
        public int BitRate => mp3.BitRate;
        public int BitRateIndex => mp3.BitRateIndex;
        public int SampleCount => mp3.SampleCount;
        public int ChannelModeExtension => mp3.ChannelExtension;
        public bool IsCopyrighted => mp3.Copyright;
        public bool HasCrc => mp3.CrcPresent;
        public bool IsCorrupted => false;
        public MpegChannelMode ChannelMode => (MpegChannelMode)(int)mp3.ChannelMode;

        public NLayer.MpegVersion Version
        {
            get
            {
                switch (mp3.MpegVersion)
                {
                    case NAudio.Wave.MpegVersion.Version1: return NLayer.MpegVersion.Version1;
                    case NAudio.Wave.MpegVersion.Version2: return NLayer.MpegVersion.Version2;
                    case NAudio.Wave.MpegVersion.Version25: return NLayer.MpegVersion.Version25;
                    default: return NLayer.MpegVersion.Unknown;
                }
            }
        }

        public NLayer.MpegLayer Layer
        {
            get
            {
                switch (mp3.MpegLayer)
                {
                    case NAudio.Wave.MpegLayer.Layer1: return NLayer.MpegLayer.LayerI;
                    case NAudio.Wave.MpegLayer.Layer2: return NLayer.MpegLayer.LayerII;
                    case NAudio.Wave.MpegLayer.Layer3: return NLayer.MpegLayer.LayerIII;
                    default: return NLayer.MpegLayer.Unknown;
                }
            }
        }

        public void Reset()
        {
            bitPosition = (mp3.CrcPresent ? 6 : 4) * 8;
        }

        public int ReadBits(int bitCount)
        {
            int value = 0;
            byte[] data = mp3.RawData;
            for (int i = 0; i < bitCount; i++, bitPosition++)
            {
                int index = bitPosition >> 3;
                int bit = index < data.Length ? (data[index] >> (7 - (bitPosition & 7))) & 1 : 0;
                value = (value << 1) | bit;
            }
            return value;
        }
    }
}
