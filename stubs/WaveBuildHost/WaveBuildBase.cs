// Stand-in for the wave-build host's plug-in base class, which can't be had here: the host sets
// these four properties, then calls Run and Dispose.
namespace audAssetBuilderCommon
{
    using Audio;
    using audAssetBuilderProperties;

    public abstract class WaveBuildBase
    {
        public WaveFile WaveFile { get; set; }

        public WaveProperties WaveProperties { get; set; }

        public string ProjectSettingsPath { get; set; }

        public string Platform { get; set; }

        public abstract void Run();

        public abstract void Dispose();
    }
}
