// Stand-in for the host's native resampler wrapper, which can't be had here: a thin DllImport
// wrapper over Debian's libsamplerate0 (libsamplerate.so.0). Resampler is its opaque state.
namespace rage
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct Resampler
    {
    }

    public static unsafe class ResamplerHelper
    {
        private const string Library = "libsamplerate.so.0";

        private const int SincMediumQuality = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct SrcData
        {
            public float* DataIn;
            public float* DataOut;
            public long InputFrames;
            public long OutputFrames;
            public long InputFramesUsed;
            public long OutputFramesGen;
            public int EndOfInput;
            public double SrcRatio;
        }

        [DllImport(Library)]
        private static extern Resampler* src_new(int converterType, int channels, out int error);

        [DllImport(Library)]
        private static extern int src_process(Resampler* state, ref SrcData data);

        [DllImport(Library)]
        private static extern int src_reset(Resampler* state);

        [DllImport(Library)]
        private static extern Resampler* src_delete(Resampler* state);

        [DllImport(Library)]
        private static extern IntPtr src_strerror(int error);

        public static Resampler* CreateResampler(int channels)
        {
            int error;
            Resampler* state = src_new(SincMediumQuality, channels, out error);
            if (state == null)
            {
                throw new Exception("src_new failed: " + Marshal.PtrToStringAnsi(src_strerror(error)));
            }

            return state;
        }

        /// <summary>
        /// Resamples interleaved frames by ratio (output rate / input rate) into outputFrames frames.
        /// </summary>
        public static float[] Resample(Resampler* state, float[] input, int channels, double ratio, int outputFrames)
        {
            float[] output = new float[outputFrames * channels];
            src_reset(state);

            // libsamplerate gives about floor(frames * ratio) frames, so the last frame is held
            // long enough for the rounded count to be resampled audio rather than zeros.
            float[] held = new float[input.Length + ((int)Math.Ceiling(1 / ratio) * channels)];
            Array.Copy(input, held, input.Length);
            for (int i = input.Length; i < held.Length; i++)
            {
                held[i] = held[i - channels];
            }

            long inputFrames = held.Length / channels;
            long done = 0, used = 0;
            fixed (float* inPtr = held, outPtr = output)
            {
                while (done < outputFrames)
                {
                    SrcData data = new SrcData
                    {
                        DataIn = inPtr + (used * channels),
                        DataOut = outPtr + (done * channels),
                        InputFrames = inputFrames - used,
                        OutputFrames = outputFrames - done,
                        EndOfInput = 1,
                        SrcRatio = ratio
                    };
                    int error = src_process(state, ref data);
                    if (error != 0)
                    {
                        throw new Exception("src_process failed: " + Marshal.PtrToStringAnsi(src_strerror(error)));
                    }

                    if (data.OutputFramesGen == 0)
                    {
                        break;
                    }

                    used += data.InputFramesUsed;
                    done += data.OutputFramesGen;
                }
            }

            return output;
        }

        public static void FreeResampler(Resampler* state)
        {
            src_delete(state);
        }
    }
}
