/*
 * Integration tests that run the built viseme builder under mono as a child process, feed it a
 * generated wave in a fresh temp directory, and check its exit code, console output and written
 * files. Input prepares the wave and an output path, and Build launches the tool from the
 * repository root found by FindRoot, so relative stub paths such as stubs/tools/fxstudio.py
 * resolve there. The tests cover per-platform clip dictionary extensions, a custom animation
 * directory, and failure exit codes.
 */
namespace Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class VisemeBuilderTests
    {
        /// <summary>
        /// Computed once by climbing parent directories from the test binaries' directory until one
        /// holds the solution file.
        /// </summary>
        internal static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        private static string FindRoot(string dir)
        {
            // TrimEnd is needed because GetDirectoryName of a path ending in '/' returns that same
            // directory, so without it the recursion would not climb.
            return File.Exists(Path.Combine(dir, "audio-toolchain.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        private static int Build(out string output, params string[] args)
        {
            // Every argument is wrapped in double quotes so paths containing spaces, like the "out
            // dir" output directory, reach the tool as single arguments.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "audVisemeBuilderSAModule.exe") + "\" \"" + string.Join("\" \"", args) + "\"");
            start.WorkingDirectory = Root;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit so the child cannot stall on a full
                // stdout pipe.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string Input(out string outDir)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string wave = Path.Combine(dir, "line.wav");
            // The wave is renamed to line.wav so every artifact the tool writes is named line.*.
            File.Move(ResamplerTests.WriteWave(22050, 11025), wave);
            // The trailing slash lets tests build paths by plain concatenation, e.g. outDir + "PC"
            // + "/line.anim".
            outDir = Path.Combine(dir, "out dir") + "/";
            return wave;
        }

        [Theory]
        [InlineData("PC", ".wcd")]
        [InlineData("PC64", ".ycd")]
        [InlineData("XBOX360", ".xcd")]
        [InlineData("PS3", ".ccd")]
        public void GeneratedAnimationIsBuiltIntoTheClipDictionary(string platform, string extension)
        {
            string outDir;
            string wave = Input(out outDir);
            string output;
            Assert.Equal(0, Build(out output, "-input", wave, "-output", outDir, "-platform", platform, "-facefxexepath", "stubs/tools/fxstudio.py"));

            string anim = File.ReadAllText(outDir + platform + "/line.anim");
            Assert.Contains("curve mouth_open: ", anim);
            Assert.Contains("<Clip>", File.ReadAllText(outDir + platform + "/line.clip"));
            string dictionary = File.ReadAllText(outDir + "line" + extension);
            Assert.Contains("line.clip", dictionary);
            Assert.Contains(anim.Trim(), dictionary);
            Assert.Equal(new[] { "line.anim", "line.clip" }, Directory.GetFiles(outDir + platform).Select(Path.GetFileName).OrderBy(n => n));
            // Only for PS3 must both a root-level line.anim and a read-only root line.clip exist;
            // for other platforms that combination must be false.
            Assert.Equal(platform == "PS3", File.Exists(outDir + "line.anim") && File.GetAttributes(outDir + "line.clip").HasFlag(FileAttributes.ReadOnly));
        }

        [Fact]
        public void CustomAnimationIsCompressedWithTheClipsTemplate()
        {
            string outDir;
            string wave = Input(out outDir);
            string custom = Path.Combine(Path.GetDirectoryName(wave), "custom dir") + "/";
            Directory.CreateDirectory(custom);
            File.WriteAllText(custom + "line.anim", "curve mouth_open: 0.123 0.5 0.77\n");
            File.WriteAllText(custom + "line.clip", "<Clip><Property name='Compressionfile_DO_NOT_RESOURCE'><Attribute name='Compressionfile_DO_NOT_RESOURCE' type='string'>Default_Compress.txt</Attribute></Property></Clip>");
            string output;
            Assert.Equal(0, Build(out output, "-input", wave, "-output", outDir, "-platform", "PC", "-customanimdir", custom));

            Assert.DoesNotContain("fxstudio", output);
            Assert.Contains("-compressionrules tolerance=0.05;maxblocksize=64;", output);
            // The custom curve 0.123 0.5 0.77 is expected in the dictionary as 0.1 0.5 0.75 after
            // compression.
            Assert.Contains("curve mouth_open: 0.1 0.5 0.75", File.ReadAllText(outDir + "line.wcd"));
        }

        [Fact]
        public void FailuresExitNonZero()
        {
            string outDir;
            string wave = Input(out outDir);
            string output;
            Assert.Equal(1, Build(out output, "-input", wave, "-output", outDir, "-platform", "PC", "-facefxexepath", "stubs/tools/none"));
            Assert.Contains("Error - could not find FxStudio executable: stubs/tools/none", output);

            // The ".missing" suffix names a nonexistent input, so the FaceFX step fails rather
            // than the executable lookup.
            Assert.Equal(1, Build(out output, "-input", wave + ".missing", "-output", outDir, "-platform", "PC", "-facefxexepath", "stubs/tools/fxstudio.py"));
            Assert.Contains("Error - FaceFX step failed", output);

            // A -platform flag with no value must give exit code 255, distinct from the 1 used for
            // step failures.
            Assert.Equal(255, Build(out output, "-input", wave, "-output", outDir, "-platform"));
        }
    }
}
