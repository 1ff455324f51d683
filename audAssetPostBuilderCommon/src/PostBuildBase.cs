/*
 * Parses command-line flags into settings that derived post-build steps read in their Run
 * implementation. The constructor walks the argument array once. Input, output and type-filter
 * values may repeat and are collected into lists. Platform, project-settings and XSL values are
 * single, and a later flag overwrites an earlier one. Unknown arguments are skipped.
 */
using System;
using System.Collections.Generic;

namespace audAssetPostBuilderCommon
{
    /// <summary>
    /// Base class for post building xml
    /// </summary>
    public abstract class PostBuildBase
    {   
        // String container for type of objects to process, these are things
        // like "soundtype", "trackertype" etc
        public List<String> TypeFilters { get; private set; }
        public List<String> InputFiles { get; private set; }
        public List<String> OutputFiles { get; private set; }
        public String XSLFile { get; private set; }
        public String Platform { get; private set; }
        public String ProjectSettingsPath { get; private set; }
      
        /// <summary>
        /// Constructor
        /// </summary>
        protected PostBuildBase(String[] args)
        {
            // The lists are created before parsing, so they are empty rather than null when their
            // flag is absent; the string properties stay null instead.
            TypeFilters = new List<String>();
            InputFiles = new List<String>();
            OutputFiles = new List<String>();

            for (int a = 0; a < args.Length; a++)
            {
                switch (args[a])
                {
                    case "-inputFile":
                        // The pre-increment consumes the value so it is not tested as a flag; a
                        // flag given last in args throws IndexOutOfRangeException.
                        InputFiles.Add(args[++a]);
                        break;
                    case "-outputFile":
                        OutputFiles.Add(args[++a]);
                        break;
                    case "-platform":
                        {
                            // The value is read without advancing a, so the next pass also tests
                            // it against these labels. For example, "xenon_dev" becomes
                            // "XENON_DEV", which contains XENON and maps to "XBOX360", while "ps3"
                            // stays "PS3".
                            String platformString = args[a + 1].ToUpper();
                            if (platformString.Contains("XENON"))
                            {
                                Platform = "XBOX360";
                            }
                            else
                            {
                                Platform = platformString;
                            }
                        }
                        break;
                    case "-typeFilter":
                        TypeFilters.Add(args[++a]);
                        break;
                    case "-projectSettings":
                        ProjectSettingsPath = args[a + 1];
                        break;
                    case "-xsl":
                        XSLFile = args[a + 1];
                        break;
                }
            }                  
        }

        public abstract void Run();
    }
}
