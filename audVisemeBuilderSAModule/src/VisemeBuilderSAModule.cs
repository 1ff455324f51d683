using System;
using System.Linq;
using System.Text;
using System.Configuration;
using System.IO;
using System.Diagnostics;
using RSG.ManagedRage.ClipAnimation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace audVisemeBuilderSAModule
{
    /// <summary>
    /// This class uses FaceFX and Rage procedures to convert the supplied audio (.wav) file
    /// to a viseme animation - builds ANIMSET, ANIM & CLIP Files - Uses Compression Templates
    /// </summary>
    public class VisemeBuilderSAModule
    {
        #region Constants and Members
        /// <summary>
        /// Animation group name shared by the analyze, select and export lines of the FaceFX
        /// script, so all three must agree.
        /// </summary>
        private const string groupName = "group";

        private TextWriter tw;
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int GetShortPathName(
         string pathName,
         StringBuilder shortName,
           int cbShortName);

        /// <summary>
        /// Output, temp and custom-anim paths are built by plain concatenation, so -output and
        /// -customanimdir must end with a path separator.
        /// </summary>
        private string input = "",
                  output = "",
                  Platform = "",
                  tempFolder = "",
                  animSetPath = "",
                  FaceFXActorSaveFile = "",
                  FaceFXCollapsedActorFile = "",
                  rexAnimSetPath = "",
                  rexAnimPath = "",
                  rexClipPath = "",
                  rexAnimCopyToPath = "",
                  rexClipCopyToPath = "",
                  clipListFile = "",
                  scriptFile = "",
                  luaScriptFile = "",
                  platformString = "",
                  customAnimPath = "",
                  customClipPath = "";

        private bool useCustomAnim = false;

        private bool isPs3 = false, isPC = false, isPC64 = false;

        private string FxStudioExePath ="";

        private string RexExePath        = System.Configuration.ConfigurationManager.AppSettings["RexExePath"];
        private string CompressExePath   = System.Configuration.ConfigurationManager.AppSettings["CompressExePath"];
        private string RagebuilderExePath = System.Configuration.ConfigurationManager.AppSettings["RagebuilderExePath"];
        private string Ragebuilder64ExePath = System.Configuration.ConfigurationManager.AppSettings["Ragebuilder64ExePath"];

        private string CustomAnimDir     = "";
        private string FaceFXActorOriginalFile = System.Configuration.ConfigurationManager.AppSettings["FaceFXActorOriginalFile"];

        private bool initFailed = false;

        #endregion

        #region Public Methods
        /// <summary>
        /// Flags are matched case-insensitively and each consumes the next argument as its value;
        /// unknown arguments are ignored.
        /// </summary>
        public VisemeBuilderSAModule(string[] args)
        {
            for (int i=0;i<args.Length;i++)
            {
                switch (args[i].ToUpper())
                {
                    case "-INPUT":
                        this.input = args[++i];
                        break;
                    case "-OUTPUT":
                        this.output = args[++i];
                        break;
                    case "-CUSTOMANIMDIR":
                        this.CustomAnimDir = args[++i];
                        break;
                    case "-PLATFORM":
                        this.Platform = args[++i];
                        break;
                    case "-FACEFXEXEPATH":
                        this.FxStudioExePath = args[++i];
                        break;
                }
            }
                
            // The temp folder is the output folder, so intermediate files and results share one
            // directory tree.
            tempFolder = output;

            isPs3  = string.Compare(Platform, "Playstation 3", true) == 0 || string.Compare(Platform, "PS3", true) == 0;
            isPC = string.Compare(Platform, "PC", true) == 0;
            isPC64 = string.Compare(Platform, "PC64", true) == 0;

            if (!Directory.Exists(tempFolder + Platform))
                Directory.CreateDirectory(tempFolder + Platform);
            if (!Directory.Exists(output + Platform))
                Directory.CreateDirectory(output + Platform);
            
            this.animSetPath        = output + Platform + "\\" + Path.GetFileNameWithoutExtension(input) + ".animset"; 
            this.rexAnimSetPath     = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(input) + ".animset"; 

            this.rexAnimCopyToPath  = tempFolder + Path.GetFileNameWithoutExtension(input) + ".anim";
            this.rexClipCopyToPath  = tempFolder + Path.GetFileNameWithoutExtension(input) + ".clip";

            // The extension is stripped twice, so an input such as "line.wav.wav" or "line.x.wav"
            // looks for "line.anim" in the custom directory.
            this.customAnimPath     = this.CustomAnimDir + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(input)) + ".anim";
            this.customClipPath     = this.CustomAnimDir + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(input)) + ".clip";

            this.FaceFXActorSaveFile = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(input) + ".facefx";
            this.FaceFXCollapsedActorFile = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(input) + "-FG_collapsed.facefx";

            this.scriptFile         = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(input) + ".fxl";
            this.clipListFile       = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(input) + ".cliplist";
            this.luaScriptFile      = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(input) + ".rbs";

            // Any platform value not recognised as PS3, PC or PC64 falls through to "xenon".
            this.platformString     = isPs3 ? "ps3" : isPC ? "win32" : isPC64 ? "win64" : "xenon"; 

            // A hand-made .anim in the custom directory skips FaceFX and Rex entirely; its clip is
            // expected beside it under the same name.
            this.useCustomAnim      = File.Exists(customAnimPath);

            if (this.useCustomAnim)
            {
                // With a custom anim, the Rex paths use the doubly stripped name to match the
                // custom files.
                rexAnimPath         = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(input)) + ".anim";
                rexClipPath         = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(input)) + ".clip";
            }
            else
            {
                rexAnimPath         = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(input) + ".anim";
                rexClipPath         = tempFolder + Platform + "\\" + Path.GetFileNameWithoutExtension(input) + ".clip";
            }
        }
        #endregion

        #region Public Methods

        public int Run()
        {
            int retval = 0;

            try
            {
                // initFailed is never set, so this branch does not run.
                if (initFailed)
                {
                    Console.Out.WriteLine("Failed initializing" + input);
                    return 1;
                }

                if(!this.useCustomAnim)
                    BuildFXLScript();

                BuildLuaScript();
                // The PS3 copy and the cleanup still run after a failed step, but retval keeps the
                // failure code.
                retval = RunFXLAndRex() ? 0 : 1;


                if (this.isPs3)
                {
                    if (File.Exists(this.rexAnimCopyToPath))
                        File.SetAttributes(this.rexAnimCopyToPath, FileAttributes.Normal);
                    // The destination is made writable first because File.Copy with overwrite
                    // fails on a read-only target; it is made read-only again afterwards.
                    File.Copy(this.rexAnimPath, this.rexAnimCopyToPath, true);
                    File.SetAttributes(this.rexAnimCopyToPath, FileAttributes.ReadOnly);

                    if(File.Exists(this.rexClipCopyToPath))
                        File.SetAttributes(this.rexClipCopyToPath, FileAttributes.Normal);
                    File.Copy(this.rexClipPath, this.rexClipCopyToPath, true);
                    File.SetAttributes(this.rexClipCopyToPath, FileAttributes.ReadOnly);
                }

                // Cleanup is skipped when an exception escapes, leaving intermediate files on
                // disk.
                Cleanup();
                return retval;
            }
            catch (Exception ex)
            {
                Console.Out.WriteLine(ex);
                return 1;
            }
        }

 
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes the FaceFX script: analyse the audio into a copy of the base actor, collapse it,
        /// then export the group as an animset. The collapsed actor path must match the name
        /// fgcollapse produces.
        /// </summary>
        private void BuildFXLScript()
        {
            try
            {
                // The StreamWriter overwrites any existing script with the same name.
                tw = new StreamWriter(scriptFile);

                // Load the original project file             
                tw.WriteLine("loadActor -file \"" + FaceFXActorOriginalFile + "\";");

                // Analyse
                tw.WriteLine("analyze -au \"" + input + "\" -aa \"Default\" -group " + groupName + ";");

                // Save the analysed actor
                tw.WriteLine("saveActor -file \"" + FaceFXActorSaveFile + "\";");

                // Collapse the file in preparation for export
                tw.WriteLine("fgcollapse -file \"" + FaceFXActorSaveFile + "\";");

                tw.WriteLine("closeActor;");

                // Load the collapsed project file
                tw.WriteLine("loadActor -file \"" + FaceFXCollapsedActorFile + "\";");

                // Select the animation group we want to export
                tw.WriteLine("select -type \"animgroup\" -names \"" + groupName + "\";");

                // Export the animation set
                tw.WriteLine("animSet -export \"" + groupName + "\" -to \"" + animSetPath + "\";");
                  
                tw.Flush();
            }
            finally
            {
                tw.Close();
            }
        }

        /// <summary>
        /// Writes the Ragebuilder script that packs the clip into a platform clip dictionary (.ccd
        /// PS3, .wcd PC, .ycd PC64, .xcd otherwise).
        /// </summary>
        private void BuildLuaScript()
        {
            try
            {
                tw = new StreamWriter(luaScriptFile);

                tw.WriteLine("set_platform( \"" + platformString + "\" )");
                tw.WriteLine("start_build() ");

                // The clip path uses forward slashes and the dictionary path doubles backslashes,
                // so both survive as script string literals.
                tw.WriteLine("load_clip( \"" + rexClipPath.Replace("\\", "/") + "\" )");
                tw.WriteLine("local result = save_clip_dictionary(\"" + (tempFolder + Path.GetFileNameWithoutExtension(input) + (isPs3 ? ".ccd" : isPC ? ".wcd" : (isPC64? ".ycd" : ".xcd")) ).Replace("\\", "\\\\") + "\", 0)");
                tw.Flush();
            }
            finally
            {
                tw.Close();
            }

        }
        
        /// <summary>
        /// Runs the tools in order: FaceFX and Rex (generated animation only), then compress and
        /// Ragebuilder. Stops at the first nonzero exit code.
        /// </summary>
        private bool RunFXLAndRex()
        {
            ProcessStartInfo start;
            Process pProcess; 
            string stdoutString;
            int exitCode = 0;
                 

            if (!this.useCustomAnim)
            {
                // The FaceFX path may contain environment variables such as %VAR%; these are
                // expanded before the existence check.
                string fxStudioPath = System.Environment.ExpandEnvironmentVariables(FxStudioExePath);
                if (!File.Exists(fxStudioPath))
                {
                    Console.WriteLine("Error - could not find FxStudio executable: " + System.Environment.ExpandEnvironmentVariables(FxStudioExePath));
                    return false;
                }

                // ------------ FaceFx ------------ 

                start = new ProcessStartInfo(fxStudioPath);
                start.RedirectStandardOutput = true;
                start.UseShellExecute = false;
                start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                start.CreateNoWindow = true;
                start.Arguments = "-exec \"" + scriptFile + "\"";


                Console.WriteLine("Running \"" + fxStudioPath + "\" " + start.Arguments);

                pProcess = new System.Diagnostics.Process();
                pProcess.StartInfo = start;
                pProcess.Start();

                // Blocks on WaitForExit() below if this is after
                stdoutString = pProcess.StandardOutput.ReadToEnd();

                // wait for it to finish
                pProcess.WaitForExit();

                exitCode = pProcess.ExitCode;
                pProcess.Close();

                if (exitCode != 0)
                {
                    Console.WriteLine("Error - FaceFX step failed for: " + input);
                    Console.WriteLine(stdoutString);
                    return false;
                }

                Console.WriteLine(stdoutString);

                // ------------ Rex ------------ 
                start = new ProcessStartInfo(RexExePath);

                start.RedirectStandardOutput    = true;
                start.UseShellExecute           = false;
                start.CreateNoWindow            = true;
                start.WindowStyle               = System.Diagnostics.ProcessWindowStyle.Hidden;
                // Rex reads the animset FaceFX exported and writes the .anim and .clip into the
                // platform subfolder. Paths are quoted so that a space stays inside its argument;
                // the folder's closing backslash is doubled so that it does not escape the quote.
                start.Arguments                 = string.Format("-outputdir=\"{0}\\\\\" -input=\"{1}\"", Path.Combine(tempFolder, Platform), rexAnimSetPath);

                Console.WriteLine("Running " + RexExePath + " " + start.Arguments);

                pProcess            = new System.Diagnostics.Process();
                pProcess.StartInfo  = start;

                pProcess.Start();
                    
                stdoutString        = pProcess.StandardOutput.ReadToEnd();
                pProcess.WaitForExit();
             
                exitCode = pProcess.ExitCode;
                pProcess.Close();

                if (exitCode != 0)
                {
                    Console.WriteLine("Error - rexFaceFX step failed for: " + input);
                    Console.WriteLine(stdoutString);
                    return false;
                }
            }
           
                 
            // --------------- Compress Step -------------------


            start                           = new ProcessStartInfo(CompressExePath);
            start.RedirectStandardOutput    = true;
            start.UseShellExecute           = false;
            start.CreateNoWindow            = true;
            start.WindowStyle               = System.Diagnostics.ProcessWindowStyle.Hidden;

            // For generated animations the compressor rewrites the Rex .anim in place.
            if(!this.useCustomAnim)
                start.Arguments                 = "-anim=\"" + rexAnimPath + "\" -out=\"" + rexAnimPath + "\"";
            else
            {
                // The custom clip is copied over the Rex clip path so the Ragebuilder script finds
                // it where the generated clip would be.
                MClip.Init();
                MClip clip = new MClip(MClip.ClipType.eClipTypeAnimation); 

                string templatePath = "";

                // Copy clip in place
                if (File.Exists(rexClipPath))
                    File.SetAttributes(rexClipPath, FileAttributes.Normal);
                File.Copy(customClipPath, rexClipPath, true);
                File.SetAttributes(rexClipPath, FileAttributes.ReadOnly);
                
                // Get template from Clip
                if( File.Exists(rexClipPath))
                {
                    // Loading the clip finds the compression template named in its
                    // Compressionfile_DO_NOT_RESOURCE string attribute; templatePath stays empty if the
                    // attribute is absent.
                    if(clip.Load(rexClipPath) == true)
                    {
                        foreach(MProperty pr in clip.GetProperties())
                        {
                            if(string.Compare(pr.GetName(), "Compressionfile_DO_NOT_RESOURCE", true) == 0)
                            {
                                foreach(MPropertyAttribute prA in pr.GetPropertyAttributes())
                                { 
                                    if(string.Compare(prA.GetName(), "Compressionfile_DO_NOT_RESOURCE", true) == 0)
                                    {
                                        MPropertyAttributeString strA = prA as MPropertyAttributeString;

                                        if(strA != null)
                                        {
                                            templatePath = Path.Combine(ConfigurationManager.AppSettings["CompressionTemplatesBaseDir"], strA.GetString());
                                            // Only the inner loop is left; later matching
                                            // properties can overwrite templatePath.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                string template = "";
                if(File.Exists(templatePath))
                {
                    template = File.ReadAllText(templatePath);

                    // Remove all spaces
                    template = template.Replace(" ", "");

                    // All whitespace is removed so the template text passes as one command-line
                    // token.
                    template = System.Text.RegularExpressions.Regex.Replace(template, @"[ \n\r\t]", "");
                   
                }

                // Without a readable, non-empty template the custom anim is compressed with
                // default rules.
                if(string.IsNullOrEmpty(template))
                    start.Arguments = "-anim=\"" + customAnimPath + "\" -out=\"" + rexAnimPath + "\"";
                else
                    start.Arguments = "-anim=\"" + customAnimPath + "\" -out=\"" + rexAnimPath + "\" -compressionrules " + template; 
            }


            Console.WriteLine("Running " + CompressExePath + " " + start.Arguments);

            pProcess                        = new System.Diagnostics.Process();
            pProcess.StartInfo              = start;

            pProcess.Start();
       
            stdoutString                    = pProcess.StandardOutput.ReadToEnd();
            pProcess.WaitForExit();
           
            exitCode                        = pProcess.ExitCode;
            pProcess.Close();

            if (exitCode != 0)
            {
                Console.WriteLine("Error - compress step failed for: " + input);
                Console.WriteLine(stdoutString);
                return false;
            }
            
            
            // -------------- Ragebuilder --------------

            if(isPC64)
                start                           = new ProcessStartInfo(Ragebuilder64ExePath);
            else
                start                           = new ProcessStartInfo(RagebuilderExePath);

            start.RedirectStandardOutput    = true;
            start.UseShellExecute           = false;
            start.CreateNoWindow            = true;
            start.WindowStyle               = System.Diagnostics.ProcessWindowStyle.Hidden;
            // Build, shader and shader database directories come from app settings; a missing key
            // adds an empty value after its flag.
            start.Arguments                 = "\"" + luaScriptFile + "\" -uncompressedresources -nopopups -rebuild true -build " + ConfigurationManager.AppSettings["RageBuilderBuildDirParam"] +
                                                              " -shader " + ConfigurationManager.AppSettings["RageBuilderShaderDirParam"] +
                                                              " -shaderdb " + ConfigurationManager.AppSettings["RageBuilderShaderDBDirParam"];

            pProcess                        = new System.Diagnostics.Process();
            pProcess.StartInfo              = start;
            pProcess.Start();

            stdoutString                    = pProcess.StandardOutput.ReadToEnd();
            pProcess.WaitForExit();

            exitCode                        = pProcess.ExitCode;
            pProcess.Close();

            if (exitCode != 0)
            {
                Console.WriteLine("Error - ragebuilder step failed for: " + input);
                Console.WriteLine(stdoutString);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes intermediate files only; the final anim, clip and clip dictionary are left in
        /// place.
        /// </summary>
        private void Cleanup()
        {
            if(File.Exists(this.animSetPath))
                File.Delete(this.animSetPath);

            if(File.Exists(this.rexAnimSetPath))
                File.Delete(this.rexAnimSetPath);

            if(File.Exists(this.scriptFile))
                File.Delete(this.scriptFile);

            if(File.Exists(this.FaceFXActorSaveFile))
                File.Delete(this.FaceFXActorSaveFile);

            if(File.Exists(this.FaceFXCollapsedActorFile))
                File.Delete(this.FaceFXCollapsedActorFile);

            if(File.Exists(this.clipListFile))
                File.Delete(this.clipListFile);

            if(File.Exists(this.luaScriptFile))
                File.Delete(this.luaScriptFile);
        }

        #endregion

    }
}
