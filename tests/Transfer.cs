/*
 * One transfer shared by every test, as ImageMapFile keeps the first mapping for the life of the
 * process (shared/NOTES.md 10): photo files under a temporary folder, their fileInfo, and the
 * stand-ins of stubs/ installed into that folder and into the registry named by MONO_REGISTRY_PATH.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeltaTro.Tests
{
  static class Transfer
  {
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "VeltaTro.Tests");
    public static readonly string Photos = Path.Combine(Root, "photos");
    public static readonly string Bin = Path.Combine(Root, "Digital Imaging", "bin");
    public static readonly DateTime[] Modified =
      {DateTime.Now.Date.AddDays(-2), DateTime.Now.Date.AddDays(-1).AddHours(9), new DateTime(2000, 1, 1)};
    public static readonly string FileInfo;
    static readonly string log = Path.Combine(Root, "standin.log");

    static Transfer()
    {
      if (Directory.Exists(Root)) Directory.Delete(Root, true);
      Directory.CreateDirectory(Photos);
      FileInfo = "<fileInfo>";
      for (int i = 0; i < Modified.Length; i++)
      {
        File.WriteAllText(Photo(i), "");
        FileInfo += "<file><camerapath>DCIM/100TEST/" + Name(i) + "</camerapath><pcpath>" + Photo(i) +
          "</pcpath><modified>" + Format(Modified[i]) +
          "</modified><status>" + (i == 2 ? "found" : "new") + "</status></file>";
      }
      FileInfo += "</fileInfo>";
      ImageMapFile.ImageMap(FileInfo);

      string install = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
        "../../../../stubs/install.sh"));
      Process p = Process.Start(new ProcessStartInfo("bash", "\"" + install + "\" \"" + Root + "\"")
        {UseShellExecute = false});
      p.WaitForExit();
      Assert.Equal(0, p.ExitCode);
      Environment.SetEnvironmentVariable("STAND_IN_LOG", log);
    }

    /// <summary>A date as fileInfo and the camera's clock give it.</summary>
    public static string Format(DateTime date)
    {
      return date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
    }

    public static string Name(int i)
    {
      return "IMG_000" + (i + 1) + ".JPG";
    }

    public static string Photo(int i)
    {
      return Path.Combine(Photos, Name(i));
    }

    /// <summary>Runs job with the stand-ins exiting with exitCode; returns what they were given.</summary>
    public static string Runs(int exitCode, Action job)
    {
      File.Delete(log);
      Environment.SetEnvironmentVariable("STAND_IN_EXIT_CODE", exitCode.ToString());
      try
      {
        job();
      }
      finally
      {
        Environment.SetEnvironmentVariable("STAND_IN_EXIT_CODE", null);
      }
      return File.Exists(log) ? File.ReadAllText(log) : "";
    }

    /// <summary>Waits for a program that was started and not waited for.</summary>
    public static string AwaitRun(string program)
    {
      for (int i = 0; i < 300 && !(File.Exists(log) && File.ReadAllText(log).Contains(program)); i++)
        Thread.Sleep(100);
      return File.ReadAllText(log);
    }

    /// <summary>Forgets the files that MpvWriter remembered, as a new process would.</summary>
    public static void ForgetRememberedFiles()
    {
      ((ArrayList) typeof(MpvWriter).GetField("additionalFiles", BindingFlags.NonPublic |
        BindingFlags.Static).GetValue(null)).Clear();
    }
  }
}
