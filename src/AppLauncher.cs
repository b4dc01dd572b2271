/*
 * Starts an imaging program by name or by explicit path, waits until it is ready for input, and
 * can also block until it exits to return its exit code. It also builds paths under the temp
 * folder reported by the COM SystemClass. The static process field links the two entry points:
 * LaunchApplication sets it and RunApplication then waits on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

using HPQUTILLib;

namespace VeltaTro
{
  public class AppLauncher
  {
    /// <summary>
    /// Shared by all callers and overwritten by each launch, so RunApplication waits on the process
    /// its own LaunchApplication call has just started.
    /// </summary>
    static Process process;

    public static void LaunchApplication(string applicationName, 
      string appPath, string arguments)
    {
      // Get the full path if not provided.
      String path = appPath;
      // Only an exactly empty path triggers the registry lookup, and the program is then expected
      // at InstallFolder\Digital Imaging\bin\<applicationName>.exe.
      if ("" == path)
      {
        string keyPath = @"SOFTWARE\MellaDor\DigitalImaging";
        RegistryKey appKey = Registry.LocalMachine.OpenSubKey(keyPath);
        if (appKey == null)
          throw new System.Exception("No key found = " + keyPath);
        String installFolder = (String)appKey.GetValue("InstallFolder");
        if (installFolder == null)
          throw new System.Exception("No ProgamPath = " + keyPath + @"\ProgramDir");
        path = installFolder + @"\Digital Imaging\bin\" +
                      applicationName + ".exe";
      }

      if (!File.Exists(path))
        throw new System.Exception("Could not launch the program " + path);

      process = Process.Start(path, arguments);

      // A program that does not reach an idle input loop within two minutes is killed and reported
      // as not started. Only Windows has an input-idle state to wait for.
      if (Environment.OSVersion.Platform == PlatformID.Win32NT &&
          !process.WaitForInputIdle(2 * 60 * 1000))     //  2 minutes
      {
        process.Kill();
        throw new System.Exception("Did not start program " + path);
      }
    }

    public static int RunApplication(string applicationName, 
      string appPath, string arguments)
    {
      LaunchApplication(applicationName, appPath, arguments);
      process.WaitForExit();
      return process.ExitCode;
    }

    public static string TempFile(string baseName)
    {
      return AppLauncher.TempDir() + @"\" + baseName;
    }

    public static string TempDir()
    {
      HPQUTILLib.ISystem system = new SystemClass();
      return system.GetTempDir();
    }
  }
}
