/*
 * Holds base folder paths built by stepping up from the executable's startup folder.
 */
namespace LiveUpdate
{
    public class Tool
    {
        public static string RootPath = System.Windows.Forms.Application.StartupPath + @"/../../../";
        public static string MainRootPath = System.Windows.Forms.Application.StartupPath + @"/../../../../../";
    }
}
