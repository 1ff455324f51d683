using Audio;
using rage;
using System;
using System.Linq;
using System.Text;
using audAssetBuilderCommon;
using audAssetBuilderProperties;

// Assembly to resample wave files
public partial class MResampler : WaveBuildBase, IDisposable
{

    // Run method from which the Wave Builder is activated
    public override void Run()
    {
        audProjectSettings projectSettings = new audProjectSettings(ProjectSettingsPath);
        // The platform must be selected by tag before GetCurrentPlatform is read below.
        projectSettings.SetCurrentPlatformByTag(Platform);
        m_AlignmentSamples = projectSettings.GetCurrentPlatform().AlignmentSamples;
        m_Encoder = projectSettings.GetCurrentPlatform().Encoder;

        if (WaveProperties == null)
        {
            throw new Exception("No wave properties file found for " + WaveFile.FileName);
        }

        // Source rate, size and sample count are recorded before Resample can change WaveFile.
        WaveProperties.SourceAsset.SampleRate = (int)WaveFile.Format.SampleRate;
        WaveProperties.SourceAsset.Size = WaveFile.Data.RawData.Length;
        WaveProperties.SourceAsset.NumberOfSamples = WaveFile.Data.NumSamples;

        // Set default for the number of built samples.
        WaveProperties.BuiltAsset.NumberOfSamplesPostResampling = WaveFile.Data.NumSamples;
        
        // mp3 alignment is different, so override m_AlignmentSamples
        if (string.Compare(WaveProperties.BuiltAsset.CompressionType, "MP3", true) == 0)
        {
            // An MP3 frame holds 1152 samples, so this replaces the platform alignment for MP3
            // output.
            m_AlignmentSamples = 1152;
        }

        // If no rate is specified, store the source rate
        if (!WaveProperties.BuiltAsset.HasValidSampleRate())
        {
            // This guarantees a target rate, which equals the source rate when none was set.
            WaveProperties.BuiltAsset.SampleRate = WaveProperties.SourceAsset.SampleRate;
        }

        // Only try to resample the data if there is enough actual data
        if (WaveFile.Data.NumSamples > (uint)m_AlignmentSamples)
        {
            Resample(WaveFile, WaveProperties);


            // Align loop points if required
            if (WaveFile.Sample != null)
            {
                // Only a single loop is aligned; waves with zero or several loops are left
                // unchanged.
                if (WaveFile.Sample.Loops.Count == 1)
                {
                    // Only wave assets with a loop section are going to require alignment
                    if (string.Compare(projectSettings.GetCurrentPlatform().Encoder, "PCMENCODER", true) != 0)
                    {
                        // Only align when using an encoder
                        if (WaveProperties.BuiltAsset.Compression != (uint)WaveProperties.AudioCompression.COMPRESSION_IMAADPCM)
                        {
                            // Don't align if we are using IMAADPCM
                            AlignLoop(WaveFile, WaveProperties);
                        }
                    }
                }
            }
        }
    }

    unsafe private void ReleaseResampler()
    {
        ResamplerHelper.FreeResampler(m_Resampler);
    }

    protected virtual void Dispose(bool disposing)
    {

        // The native resampler is freed only on this path.
        if (disposing)
        {
            // Free unmanaged resources
            ReleaseResampler();
        }
    }

    #region Dispose Functions
    public sealed override void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }
    #endregion

    

    #region Member Variable
    unsafe private Resampler* m_Resampler;
    unsafe private int m_AlignmentSamples;
    unsafe private string m_Encoder;

    #endregion
}
