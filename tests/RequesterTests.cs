/*
 * Jobs 1 to 7 and 11 of shared/JOBS.md: each requester as the host calls it, starting the
 * stand-ins that stubs/install.sh put in place.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xunit;

namespace VeltaTro.Tests
{
  /// <summary>
  /// Each test runs a requester through Transfer.Runs, which sets the exit code of every program
  /// started and returns their log: the program's name, each argument on its own line, then the
  /// text of any argument that is an existing file.
  /// </summary>
  public class RequesterTests
  {
    /// <summary>
    /// Registry keys read when finding the panorama stitcher; the set-up fills the first, and one
    /// test removes it and then puts it back.
    /// </summary>
    const string HpBaseKey = @"SOFTWARE\MellaDor\DigitalImaging\Panorama Stitching\XML_Import";
    const string PMKKey = @"SOFTWARE\ArcSoft\Panorama Maker\XML_Import";

    /// <summary>
    /// These helpers build intents text in which each file element names a photo by its camera path
    /// and holds that photo's intents.
    /// </summary>
    static string Intents(params string[] files)
    {
      return "<intents>" + String.Concat(files) + "</intents>";
    }

    static string File(int photo, string intents)
    {
      return "<file path=\"DCIM/100TEST/" + Transfer.Name(photo) + "\">" + intents + "</file>";
    }

    static string Intent(string id, string label, string category, string inner)
    {
      return "<intent id=\"" + id + "\" label=\"" + label + "\" category=\"" + category + "\">" +
        inner + "</intent>";
    }

    /// <summary>
    /// panId groups photos into one sequence and x is the photo's place in it; width and height go
    /// into the layout element.
    /// </summary>
    static string Panorama(string panId, int x, int width, int height)
    {
      return Intent("20", "Panorama", "Create", "<service type=\"panorama\"/><panorama><panid>" + panId +
        "</panid><placement>" + x + ",0</placement><layout type=\"horizontal\" width=\"" + width +
        "\" height=\"" + height + "\"/></panorama>");
    }

    static readonly string email = Intent("7", "Email", "Share", "<service type=\"email\"/>");

    /// <summary>
    /// Writing an album from an empty list fills that list with MpvWriter's remembered files, which
    /// is how they are read here.
    /// </summary>
    static ArrayList Remembered()
    {
      ArrayList files = new ArrayList();
      new MpvWriter().CreateXmlFile(Path.Combine(Transfer.Root, "remembered.pvm"), "", files);
      return files;
    }

    [Fact]
    public void AppLauncherFindsProgramsByNameOrPathAndReturnsExitCode()
    {
      string runs = Transfer.Runs(3, () =>
        Assert.Equal(3, AppLauncher.RunApplication("hpqisiex", "", "-x \"a b\"")));
      Assert.Equal("hpqisiex\n  arg: -x\n  arg: a b\n", runs);

      // A full path is used as given, and the name argument goes unused.
      runs = Transfer.Runs(0, () => AppLauncher.RunApplication("unused",
        Path.Combine(Transfer.Bin, "hpqprntw.exe"), ""));
      Assert.Equal("hpqprntw\n", runs);

      // An unknown program name throws a plain Exception whose message names the .exe file.
      Exception e = Assert.Throws<Exception>(() => AppLauncher.LaunchApplication("hpqnone", "", ""));
      Assert.Contains("hpqnone.exe", e.Message);
    }

    [Fact]
    public void PrintWritesPrintJobOfNonIndexImagesAndRunsPrintProgram()
    {
      // NOT_COPIED.JPG has no entry in the fileInfo, and IMG_0002 is in an index job. Count weighs
      // all images (2 × 2 + 1 + 1 = 6), but the print job gets only photos 0 and 2.
      string dpof = "[HDR]\r\nGEN REV = 01.10\r\n" +
        "[JOB]\r\nPRT TYP = STD\r\nPRT QTY = 002\r\n<IMG SRC = \"../DCIM/100TEST/IMG_0001.JPG\">\r\n" +
        "<IMG SRC = \"../DCIM/100TEST/NOT_COPIED.JPG\">\r\n" +
        "[JOB]\r\nPRT TYP = IDX\r\nPRT QTY = 001\r\n<IMG SRC = \"../DCIM/100TEST/IMG_0002.JPG\">\r\n" +
        "[JOB]\r\nPRT TYP = STD\r\nPRT QTY = 001\r\n<IMG SRC = \"../DCIM/100TEST/IMG_0003.JPG\">\r\n";
      IIntentRequester printer = new PrintRequester();
      Assert.Equal(6, printer.Count(dpof));

      string runs = Transfer.Runs(0, () => Assert.Equal(0, printer.SExecute(dpof, Transfer.FileInfo, "1")));
      string file = AppLauncher.TempFile("PrintJob.xml");
      // The print program receives -intent and the path of PrintJob.xml, a serialized BinPackData.
      Assert.StartsWith("hpqprntw\n  arg: -intent\n  arg: " + file + "\n", runs);
      BinPackData job;
      using (Stream s = System.IO.File.OpenRead(file))
        job = (BinPackData) new XmlSerializer(typeof(BinPackData)).Deserialize(s);
      Assert.Equal(2, job.PhotoList.Count);
      int[] photos = {0, 2};
      int[] copies = {2, 1};
      for (int i = 0; i < 2; i++)
      {
        Assert.Equal(Transfer.Photo(photos[i]), job.PhotoList[i].Path);
        Assert.Single(job.PhotoList[i].PhotoSizeList);
        // Each print is 4x6, with the DPOF job's quantity as its copies.
        Assert.Equal(PhotoSizeEnum.in4x6, job.PhotoList[i].PhotoSizeList[0].StandardSize);
        Assert.Equal(copies[i], job.PhotoList[i].PhotoSizeList[0].Quantity);
      }

      // Other exit codes than 875 are no error; 875 itself is no exit status on Linux, where a
      // process exits with 8 bits.
      Transfer.Runs(1, () => printer.SExecute(dpof, Transfer.FileInfo, "1"));
    }

    [Fact]
    public void ServiceGroupsFilesByIntentAndLeavesOutPanoramas()
    {
      // Photo 0 carries email and a panorama intent, photo 1 email only; the panorama is left out
      // of the execute list, so one email Intent lists both photos.
      string intents = Intents(File(0, email + Panorama("A", 0, 2, 1)), File(1, email));
      IIntentRequester service = new EServiceRequester();
      Assert.Equal(2, service.Count(intents));

      string runs = Transfer.Runs(0, () => Assert.Equal(0, service.SExecute(intents, Transfer.FileInfo, "42")));
      string file = AppLauncher.TempFile("execute.xml");
      // The arguments are -exec with execute.xml, then -CtxID with the cue id.
      Assert.StartsWith("hpqisiex\n  arg: -exec\n  arg: " + file + "\n  arg: -CtxID\n  arg: 42\n", runs);
      XmlDocument list = new XmlDocument();
      list.LoadXml(System.IO.File.ReadAllText(file));
      Assert.Single(list.SelectNodes("/ExecIntentList/Intent"));
      Assert.Equal("7", list.SelectSingleNode("/ExecIntentList/Intent/IntentId").InnerText);
      Assert.Equal("email", list.SelectSingleNode("/ExecIntentList/Intent/Type").InnerText);
      XmlNodeList names = list.SelectNodes("/ExecIntentList/Intent/FileList/FileProperties/FileName");
      Assert.Equal(new[] {Transfer.Photo(0), Transfer.Photo(1)}, new[] {names[0].InnerText, names[1].InnerText});
    }

    [Fact]
    public void ServiceWithoutIntentsRunsWithCueOnly()
    {
      string runs = Transfer.Runs(0, () => new EServiceRequester().SExecute("", Transfer.FileInfo, "42"));
      // With empty intents only -CtxID and the cue id are passed.
      Assert.Equal("hpqisiex\n  arg: -CtxID\n  arg: 42\n", runs);
    }

    [Fact]
    public void TurboAppIntentsWriteLauncherAndFileList()
    {
      // The launcher's folder is made on the first run.
      string work = Path.Combine(Transfer.Root, "turbo");
      Directory.CreateDirectory(work);
      // The current directory decides where the turboapps folder is made.
      Directory.SetCurrentDirectory(work);
      string turbo = Intent("12", "Slideshow", "TurboApps",
        "<service type=\"turboapp\"><blades><blade><Slideshow/></blade></blades></service>");
      string intents = Intents(File(0, turbo), File(1, turbo + email));

      // Opening the .trb through the shell is not available under Mono (shared/NOTES.md 8).
      Transfer.Runs(0, () => Assert.Throws<Win32Exception>(() =>
        new EServiceRequester().SExecute(intents, Transfer.FileInfo, "42")));
      string folder = Path.Combine(work, "turboapps");
      // Slideshow.txt lists the photos carrying the turbo app intent, one per line.
      Assert.Equal(new[] {Transfer.Photo(0), Transfer.Photo(1)},
        System.IO.File.ReadAllLines(Path.Combine(folder, "Slideshow.txt")));
      XmlDocument trb = new XmlDocument();
      trb.Load(Path.Combine(folder, "Slideshow.trb"));
      XmlNodeList blades = trb.SelectNodes("/service/blades/blade");
      Assert.Equal(2, blades.Count);
      // The first blade opens the file list through a path joined with a backslash, even on Linux;
      // the intent's own blade follows it.
      Assert.Equal(Directory.GetCurrentDirectory() + @"\turboapps\Slideshow.txt",
        blades[0].SelectSingleNode("OpenFileList/fileName").InnerText);
      Assert.Equal("Slideshow", blades[1].FirstChild.Name);
    }

    [Fact]
    public void ConfigureStartsConfigurationProgram()
    {
      Transfer.Runs(0, () => new EServiceRequester().Configure("usb:002"));
      // Configure does not wait for the program, so the log is polled with AwaitRun.
      Assert.Contains("hpqiscfg\n  arg: usb:002\n", Transfer.AwaitRun("hpqiscfg"));
    }

    [Fact]
    public void PanoramaStitchesEachSequenceInPlacementOrder()
    {
      Transfer.ForgetRememberedFiles();
      // Because IMG_0001-P.jpg already exists, sequence A's output gets the name IMG_0001-P1.jpg
      // instead.
      System.IO.File.WriteAllText(Path.Combine(Transfer.Photos, "IMG_0001-P.jpg"), "");
      string intents = Intents(File(1, Panorama("A", 0, 2, 1)), File(0, email + Panorama("A", 1, 2, 1)),
        File(2, Panorama("B", 0, 1, 1)));
      IIntentRequester panorama = new PanoramaRequester();
      // Sequences A and B give a count of 2.
      Assert.Equal(2, panorama.Count(intents));

      string runs = Transfer.Runs(0, () => Assert.Equal(0, panorama.SExecute(intents, Transfer.FileInfo, "1")));
      // The log is split at each start of the stitcher, giving one part per sequence.
      string[] stitches = runs.Split(new[] {"panostitch\n"}, StringSplitOptions.RemoveEmptyEntries);
      Assert.Equal(2, stitches.Length);
      Assert.Contains("<width>2</width>", stitches[0]);
      // Sequence A lists photo 1 (placement 0) before photo 0 (placement 1).
      Assert.Contains("<file>" + Transfer.Photo(1) + "</file><file>" + Transfer.Photo(0) + "</file></files>",
        stitches[0]);
      Assert.Contains("<outputfile>IMG_0001-P1.jpg</outputfile>", stitches[0]);
      Assert.Contains("<width>1</width>", stitches[1]);
      Assert.Contains("<outputfile>IMG_0003-P.jpg</outputfile>", stitches[1]);
      // The output is remembered under a backslash path.
      Assert.Contains(Transfer.Photos + @"\IMG_0001-P1.jpg", Remembered().ToArray());
    }

    /// <summary>
    /// Exit codes 0 and 10 count as success and remember the output; 2 and 3 count one failure and
    /// remember nothing.
    /// </summary>
    [Theory]
    [InlineData(0, 0)]
    [InlineData(10, 0)]
    [InlineData(2, 1)]
    [InlineData(3, 1)]
    public void PanoramaExitCodesRememberOutputOrCountFailure(int exitCode, int failures)
    {
      Transfer.ForgetRememberedFiles();
      string intents = Intents(File(2, Panorama("A", 0, 1, 1)));
      Transfer.Runs(exitCode, () =>
        Assert.Equal(failures, new PanoramaRequester().SExecute(intents, Transfer.FileInfo, "1")));
      Assert.Equal(failures == 0, Remembered().Contains(Transfer.Photos + @"\IMG_0003-P.jpg"));
    }

    [Fact]
    public void PanoramaWritesPrintlistWhenOnlyPMKKeyExists()
    {
      // With the first key gone, only the second key is found; its AppName is a full path, and the
      // printlist carries its XmlVersion.
      Registry.LocalMachine.DeleteSubKeyTree(HpBaseKey);
      try
      {
        RegistryKey key = Registry.LocalMachine.CreateSubKey(PMKKey);
        key.SetValue("XmlVersion", "2");
        key.SetValue("AppName", Path.Combine(Transfer.Bin, "panostitch.exe"));
        string intents = Intents(File(1, Panorama("A", 0, 2, 1)), File(0, Panorama("A", 1, 2, 1)));
        string runs = Transfer.Runs(0, () => new PanoramaRequester().SExecute(intents, Transfer.FileInfo, "1"));
        Assert.StartsWith("panostitch\n  arg: " + AppLauncher.TempFile("Panorama.XML"), runs);
        Assert.Contains("<printlist version=\"2\">", runs);
        Assert.Contains("<width>2</width>", runs);
        Assert.Contains("<outputfile>IMG_0002-P.jpg</outputfile>", runs);
        Assert.Contains("<file>" + Transfer.Photo(0) + "</file><file>" + Transfer.Photo(1) + "</file>", runs);
      }
      finally
      {
        Registry.LocalMachine.DeleteSubKeyTree(PMKKey, false);
        // Puts the first key back with its version, folder and name, since later panorama tests
        // need it.
        RegistryKey key = Registry.LocalMachine.CreateSubKey(HpBaseKey);
        key.SetValue("XmlVersion", "1.0");
        key.SetValue("AppFolder", Transfer.Bin);
        key.SetValue("AppName", "panostitch.exe");
      }
    }

    [Fact]
    public void StitchingFoldersRunsOncePerSubfolder()
    {
      string dir = Path.Combine(Transfer.Root, "panoramas");
      // Subfolder a holds two images and b holds one, so two runs are expected; the paths in the
      // log join dir and the image with a forward slash.
      foreach (string image in new[] {"a/P1.JPG", "a/P2.JPG", "b/P3.JPG"})
      {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, image)));
        System.IO.File.WriteAllText(Path.Combine(dir, image), "");
      }
      string runs = Transfer.Runs(0, () => new PanoramaRequester().TestHPStitching(dir));
      string[] stitches = runs.Split(new[] {"panostitch\n"}, StringSplitOptions.RemoveEmptyEntries);
      Assert.Equal(2, stitches.Length);
      Assert.Contains(stitches, s => s.Contains("<width>2</width>") && s.Contains(
        "<outputfile>P2-P.jpg</outputfile>") && s.Contains("P1.JPG</file><file>" + dir + "/a/P2.JPG</file>"));
      Assert.Contains(stitches, s => s.Contains("<width>1</width>") && s.Contains("<outputfile>P3-P.jpg</outputfile>"));
    }

    [Fact]
    public void GalleryShowsNewFilesAndRememberedPanoramas()
    {
      // Photo 2 has the status found, so the album shows photos 0 and 1 with status new, then the
      // remembered panorama.
      Transfer.ForgetRememberedFiles();
      string panorama = Path.Combine(Transfer.Photos, "Panorama.jpg");
      MpvWriter.RememberFile(panorama);
      IGalleryLauncher gallery = new GalleryLauncher();
      string runs = Transfer.Runs(0, () => gallery.LaunchGallery(Transfer.FileInfo));
      string album = AppLauncher.TempFile("MpvFile.pvm");
      Assert.StartsWith("hpqthb08\n  arg: -unload\n  arg: " + album + "\n", runs);
      // LaunchGallery leaves the current directory at Transfer.Bin.
      Assert.Equal(Transfer.Bin, Directory.GetCurrentDirectory());
      XmlDocument mpv = new XmlDocument();
      mpv.LoadXml(System.IO.File.ReadAllText(album));
      ArrayList shown = new ArrayList();
      foreach (XmlNode node in mpv.GetElementsByTagName("LastURL", "http://ns.osta.org/mpv/1.0/"))
        shown.Add(node.InnerText);
      Assert.Equal(new object[] {Transfer.Photo(0), Transfer.Photo(1), panorama}, shown.ToArray());

      Transfer.ForgetRememberedFiles();
      // With no new files and nothing remembered, the gallery gets -unload with no album path.
      string found = Transfer.FileInfo.Replace("<status>new</status>", "<status>found</status>");
      Assert.Equal("hpqthb08\n  arg: -unload\n", Transfer.Runs(0, () => gallery.LaunchGallery(found)));
    }
  }
}
