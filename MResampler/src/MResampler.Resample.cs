using Audio;
using rage;
using System;
using audAssetBuilderProperties;

// The resampling half of MResampler: 16-bit PCM waves of any channel count.
public partial class MResampler
{
    // Resample the wave to the built rate when it differs from the wave's own rate
    private void Resample(WaveFile wave, WaveProperties properties)
    {
        int builtRate = properties.BuiltAsset.SampleRate;
        if (builtRate == wave.Format.SampleRate)
        {
            return;
        }

        double ratio = (double)builtRate / wave.Format.SampleRate;
        uint last = wave.Data.NumSamples - 1;
        ResampleBy(wave, ratio);
        wave.Format.SampleRate = (uint)builtRate;

        if (wave.Sample != null)
        {
            foreach (WaveLoop loop in wave.Sample.Loops)
            {
                loop.Start = (uint)Math.Round(loop.Start * ratio);
                // The end is scaled as a point within the data; a loop to the last sample keeps ending on it
                loop.End = loop.End >= last ? wave.Data.NumSamples - 1 : Math.Min(wave.Data.NumSamples - 1, (uint)Math.Round(loop.End * ratio));
            }
        }

        properties.BuiltAsset.NumberOfSamplesPostResampling = wave.Data.NumSamples;
    }

    // Bring the single loop's length to a multiple of the alignment by resampling, keeping the
    // pitch through the built rate, then pad silence in front so the loop starts on a boundary
    private void AlignLoop(WaveFile wave, WaveProperties properties)
    {
        WaveLoop loop = wave.Sample.Loops[0];
        uint alignment = (uint)m_AlignmentSamples;
        uint length = loop.End - loop.Start + 1;
        uint alignedLength = Math.Max(1u, (uint)Math.Round((double)length / alignment)) * alignment;

        if (alignedLength != length)
        {
            double ratio = (double)alignedLength / length;
            bool toEnd = loop.End >= wave.Data.NumSamples - 1;
            ResampleBy(wave, ratio);
            properties.BuiltAsset.SampleRate = (int)Math.Round(properties.BuiltAsset.SampleRate * ratio);
            wave.Format.SampleRate = (uint)properties.BuiltAsset.SampleRate;
            uint latestStart = wave.Data.NumSamples - alignedLength;
            loop.Start = toEnd ? latestStart : Math.Min(latestStart, (uint)Math.Round(loop.Start * ratio));
            loop.End = loop.Start + alignedLength - 1;
        }

        uint misalignment = loop.Start % alignment;
        if (misalignment != 0)
        {
            uint padding = alignment - misalignment;
            int paddingBytes = (int)padding * wave.Format.BlockAlign;
            byte[] padded = new byte[paddingBytes + wave.Data.RawData.Length];
            Buffer.BlockCopy(wave.Data.RawData, 0, padded, paddingBytes, wave.Data.RawData.Length);
            wave.Data.RawData = padded;
            loop.Start += padding;
            loop.End += padding;
        }

        properties.BuiltAsset.NumberOfSamplesPostResampling = wave.Data.NumSamples;
    }

    // Replace the wave's data with every channel resampled by ratio (output length / input length)
    unsafe private void ResampleBy(WaveFile wave, double ratio)
    {
        int channels = wave.Format.Channels;
        byte[] raw = wave.Data.RawData;
        float[] input = new float[raw.Length / 2];
        for (int i = 0; i < input.Length; i++)
        {
            input[i] = BitConverter.ToInt16(raw, i * 2) / 32768.0f;
        }

        if (m_Resampler == null)
        {
            m_Resampler = ResamplerHelper.CreateResampler(channels);
        }

        int frames = (int)Math.Round(wave.Data.NumSamples * ratio);
        float[] output = ResamplerHelper.Resample(m_Resampler, input, channels, ratio, frames);
        byte[] resampled = new byte[output.Length * 2];
        for (int i = 0; i < output.Length; i++)
        {
            short sample = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(output[i] * 32768.0)));
            resampled[i * 2] = (byte)sample;
            resampled[(i * 2) + 1] = (byte)(sample >> 8);
        }

        wave.Data.RawData = resampled;
    }
}
