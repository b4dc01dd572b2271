/*
 * Does the host imaging program's part, which is not in the repository: creates the VeltaTro
 * classes and hands them a transfer's inputs, one job after another in one process, as the host
 * does within one transfer. Each file argument is read and its text passed on.
 */
using System;
using System.IO;

namespace VeltaTro.Example
{
  /// <summary>
  /// Runs a sequence of jobs given on the command line, each a job name followed by its own number
  /// of arguments. A job that throws is reported and counted, and the run goes on with the next job
  /// in the same process.
  /// </summary>
  public class Program
  {
    /// <summary>
    /// Printed whenever the arguments cannot be split into jobs; the upper-case words are the
    /// arguments each job takes, in order.
    /// </summary>
    const string usage = "jobs, run in order:\n" +
      "  dates FILEINFO [NEW_FIRST_DATE]\n" +
      "  camera-date DEVICE_XML\n" +
      "  print DPOF FILEINFO CUEID\n" +
      "  service INTENTS FILEINFO CUEID\n" +
      "  panorama INTENTS FILEINFO CUEID\n" +
      "  configure DEVICE\n" +
      "  panorama-folders DIR\n" +
      "  gallery DETAILS";

    /// <summary>
    /// Parallel to argumentCounts: the index that Array.IndexOf finds for a name here selects its
    /// count there, so both arrays must keep the same order and length; for example print is index
    /// 2 and takes 3 arguments.
    /// </summary>
    static readonly string[] jobs = {"dates", "camera-date", "print", "service", "panorama",
      "configure", "panorama-folders", "gallery"};
    /// <summary>
    /// The count for dates is its minimum; Main raises it to 2 when a new first date follows.
    /// </summary>
    static readonly int[] argumentCounts = {1, 1, 3, 3, 3, 1, 1, 1};

    /// <summary>
    /// Returns 2 on a usage error, 1 if any job threw, otherwise 0.
    /// </summary>
    public static int Main(string[] args)
    {
      int failed = 0;
      int next = 0;
      if (args.Length == 0)
      {
        Console.WriteLine(usage);
        return 2;
      }
      while (next < args.Length)
      {
        // -1 for a word that is not a job name, which the check below turns into a usage error.
        int job = Array.IndexOf(jobs, args[next]);
        int count = job < 0 ? 0 : argumentCounts[job];
        // dates takes an optional new first date: any word after FILEINFO that is not a job name.
        if (job == 0 && next + 2 < args.Length && Array.IndexOf(jobs, args[next + 2]) < 0)
          count = 2;
        // A job's last argument sits at next + count, so that index must be below args.Length:
        // with "print a b", next is 0, count 3 and length 3, so 3 >= 3 prints usage. A usage error
        // ends the whole run, even after earlier jobs have already run.
        if (job < 0 || next + count >= args.Length)
        {
          Console.WriteLine(usage);
          return 2;
        }
        string[] a = new string[count];
        // Copies only the job's arguments, leaving out its name.
        Array.Copy(args, next + 1, a, 0, count);
        Console.WriteLine("== " + args[next] + " " + String.Join(" ", a));
        // Catching every exception here is what lets later jobs still run; only the exception's
        // type name and message are printed.
        try
        {
          Run(args[next], a);
        }
        catch (Exception e)
        {
          Console.WriteLine("failed: " + e.GetType().Name + ": " + e.Message);
          failed++;
        }
        // Steps past the job name and all of its arguments to the next job name.
        next += count + 1;
      }
      return failed == 0 ? 0 : 1;
    }

    /// <summary>
    /// Job names reaching here were already checked against jobs in Main, so the switch needs no
    /// default; file arguments are read inside each case.
    /// </summary>
    static void Run(string job, string[] a)
    {
      switch (job)
      {
        case "dates":
          IDateChecker checker = new DateChecker();
          // The FILEINFO text is assigned before any of the properties below are read.
          checker.DateInfo = File.ReadAllText(a[0]);
          Console.WriteLine("NumPhotos: " + checker.NumPhotos);
          Console.WriteLine("FirstDate: " + checker.FirstDate);
          Console.WriteLine("LastDate: " + checker.LastDate);
          Console.WriteLine("NumSuspicious: " + checker.NumSuspicious);
          Console.WriteLine("HasSuspiciousDates: " + checker.HasSuspiciousDates);
          // Only true when Main found a NEW_FIRST_DATE and set count to 2.
          if (a.Length > 1)
          {
            checker.NewFirstDate = a[1];
            Console.WriteLine("NewFirstDate: " + checker.NewFirstDate);
            Console.WriteLine("NewLastDate: " + checker.NewLastDate);
            Console.WriteLine(checker.GetDateInfoXml());
            // The same FILEINFO text is passed again as FileMapping before AdjustPhotoDates is
            // called.
            checker.FileMapping = File.ReadAllText(a[0]);
            checker.AdjustPhotoDates();
            Console.WriteLine("photo dates adjusted");
          }
          break;
        case "camera-date":
          DateChecker camera = new DateChecker();
          // BadDeviceDate is called before CameraDate and SystemDate are printed.
          Console.WriteLine("BadDeviceDate: " + camera.BadDeviceDate(File.ReadAllText(a[0])));
          Console.WriteLine("CameraDate: " + camera.CameraDate);
          Console.WriteLine("SystemDate: " + camera.SystemDate);
          break;
        case "print":
          Request(new PrintRequester(), a);
          break;
        case "service":
          Request(new EServiceRequester(), a);
          break;
        case "panorama":
          Request(new PanoramaRequester(), a);
          break;
        case "configure":
          // DEVICE is passed on as text, not read as a file.
          new EServiceRequester().Configure(a[0]);
          break;
        case "panorama-folders":
          // DIR is passed as a folder path, not read here.
          new PanoramaRequester().TestHPStitching(a[0]);
          break;
        case "gallery":
          IGalleryLauncher gallery = new GalleryLauncher();
          gallery.LaunchGallery(File.ReadAllText(a[0]));
          break;
      }
    }

    /// <summary>
    /// Shared by print, service and panorama: the INTENTS file (a DPOF order for print) is read
    /// once, and the same text goes to Count and then to SExecute with the FILEINFO text and CUEID
    /// as given.
    /// </summary>
    static void Request(IIntentRequester requester, string[] a)
    {
      string intent = File.ReadAllText(a[0]);
      Console.WriteLine("Count: " + requester.Count(intent));
      Console.WriteLine("SExecute: " + requester.SExecute(intent, File.ReadAllText(a[1]), a[2]));
    }
  }
}
