/*
 * Chooses how the client is removed. With a command-line argument it runs a quiet msiexec
 * uninstall of that package or GUID; without one it runs the direct cleanup of the registry entry,
 * files and path file.
 */
using System;

namespace UnSetup
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
           

            // 默认使用ConUnInstall方式移除客户端
            string[] arg = Environment.GetCommandLineArgs();
            if (arg != null && arg.Length > 1)
            {
                // The first element is the program's own path, so the first real argument is at
                // index 1.
                UnSetup applicationUnSetup = new UnSetup(UnSetupType.CmdLine, arg[1]);
                applicationUnSetup.Run();
            }
            else
            {
                UnSetup applicationUnSetup = new UnSetup(UnSetupType.ConUnInstall, "");
                applicationUnSetup.Run();
            }
        }
    }
}
