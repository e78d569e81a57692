using System;
using System.IO;
using System.Text;

namespace Dog_Whistle
{
    /// <summary>
    /// Writes notes and rests into a stream as a 16-bit mono PCM WAV file at 44100 Hz. The
    /// tempo is in beats a minute and a length of 1 is one beat; the volume is the samples'
    /// amplitude. The chunk sizes are filled in on Dispose, which leaves the stream at its end.
    /// </summary>
    public class SongWriter : IDisposable
    {
        private const int SampleRate = 44100;
        private const int HeaderSize = 44;

        private Stream mStream;
        private BinaryWriter mWriter;
        private int mTempo;
        private int mVolume;
        private bool mCloseStream;
        private long mStart;

        public SongWriter(Stream stream, int tempo, int volume, bool closeStream)
        {
            mStream = stream;
            mTempo = tempo;
            mVolume = volume;
            mCloseStream = closeStream;
            mStart = stream.Position;
            mWriter = new BinaryWriter(stream, Encoding.ASCII, true);

            mWriter.Write(Encoding.ASCII.GetBytes("RIFF"));
            mWriter.Write(0);
            mWriter.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            mWriter.Write(16);
            mWriter.Write((short)1);
            mWriter.Write((short)1);
            mWriter.Write(SampleRate);
            mWriter.Write(SampleRate * 2);
            mWriter.Write((short)2);
            mWriter.Write((short)16);
            mWriter.Write(Encoding.ASCII.GetBytes("data"));
            mWriter.Write(0);
        }

        private int SampleCount(double length)
        {
            return (int)Math.Round(length * 60.0 / mTempo * SampleRate);
        }

        public void AddNote(float frequency, double length)
        {
            int count = SampleCount(length);
            for (int i = 0; i < count; i++)
            {
                mWriter.Write((short)Math.Round(mVolume * Math.Sin(2 * Math.PI * frequency * i / SampleRate)));
            }
        }

        public void AddRest(double length)
        {
            mWriter.Write(new byte[SampleCount(length) * 2]);
        }

        public void Dispose()
        {
            mWriter.Flush();
            long end = mStream.Position;
            int dataSize = (int)(end - mStart - HeaderSize);
            mStream.Position = mStart + 4;
            mWriter.Write(dataSize + HeaderSize - 8);
            mStream.Position = mStart + HeaderSize - 4;
            mWriter.Write(dataSize);
            mWriter.Flush();
            mStream.Position = end;
            mWriter.Dispose();
            if (mCloseStream)
            {
                mStream.Dispose();
            }
        }
    }
}
