/*
 * Stand-in for the host suite's programs that VeltaTro starts (the print program hpqprntw, the
 * service programs hpqisiex and hpqiscfg, the thumbnail gallery hpqthb08 and a panorama stitcher),
 * which are not in the repository and are not rebuilt. Installed under each of those names by
 * stubs/install.sh, it prints its own name and its arguments, then the text of each argument that
 * names an existing file, and appends the same to the file named by STAND_IN_LOG when that is set.
 * It exits with the code in STAND_IN_EXIT_CODE, or 0.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace VeltaTro.Stubs
{
  public class HostProgram
  {
    public static int Main(string[] args)
    {
      StringBuilder text = new StringBuilder();
      text.AppendLine(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));
      foreach (string arg in args)
        text.AppendLine("  arg: " + arg);
      foreach (string arg in args)
      {
        if (File.Exists(arg))
          text.AppendLine("--- " + arg + Environment.NewLine + File.ReadAllText(arg));
      }

      Console.Write(text);
      string log = Environment.GetEnvironmentVariable("STAND_IN_LOG");
      if (!String.IsNullOrEmpty(log))
        File.AppendAllText(log, text.ToString());

      string exitCode = Environment.GetEnvironmentVariable("STAND_IN_EXIT_CODE");
      return String.IsNullOrEmpty(exitCode) ? 0 : Int32.Parse(exitCode);
    }
  }
}
