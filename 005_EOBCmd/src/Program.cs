/*
 * Hands the command-line arguments to SPBackup.Program.Main and returns its exit code as this
 * process's exit code.
 */
namespace EOBCmd
{
    class Program
    {
        static int Main(string[] args)
        {
            return SPBackup.Program.Main(args);
        }
    }
}
