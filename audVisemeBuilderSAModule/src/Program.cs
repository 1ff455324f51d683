using System;

namespace audVisemeBuilderSAModule
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try {
                VisemeBuilderSAModule module = new VisemeBuilderSAModule(args);
                // Exit code 0 means every external tool step succeeded; 1 means a step failed or
                // Run caught an exception.
                System.Environment.ExitCode = module.Run();
            }
            catch (Exception e) {
                Console.Error.WriteLine(e.ToString());
                // Exceptions from argument parsing reach here, for example a flag given as the
                // last argument with no value after it.
                System.Environment.ExitCode = -1;
            }
        }
    }
}
