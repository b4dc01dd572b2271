/*
 * Opens the thumbnail viewer on the photos from a transfer. It lists the PC paths of files whose
 * status is not "found" and writes them into an MPV album titled with today's date. It then runs
 * the viewer from its own folder and waits for it to exit.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace VeltaTro
{
  /// <summary>
  /// Launches Thumbnail Browser with selected photos not formatted.
  /// </summary>
  public class GalleryLauncher: IGalleryLauncher
  {
    public void LaunchGallery(string detailsFile)
    {
      String title = DateTime.Now.ToShortDateString();
      String tempMpvFile = AppLauncher.TempFile("MpvFile.pvm");

      MpvWriter m=new MpvWriter();
      String args;

      if(m.CreateXmlFile(tempMpvFile, title, FileList(detailsFile)))
      {
        // The viewer gets the manifest path only when a manifest was written; with no files it is
        // started with -unload alone.
        args = "-unload \"" + tempMpvFile + "\"";
      }
      else
      {
        args = "-unload";
      }

      string appPath=GetApplicationPath();
      // Drops the last 12 characters, the length of hpqthb08.exe, leaving the folder with its
      // trailing backslash.
      string dirPath=appPath.Substring(0,appPath.Length-12);
      Directory.SetCurrentDirectory(dirPath);
      AppLauncher.RunApplication("hpqthb08", appPath, args);
    }

    private string GetApplicationPath()
    {
      string keyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\hpqthb08.exe";
      RegistryKey appKey = Registry.LocalMachine.OpenSubKey(keyPath);
      if (appKey == null)
        throw new System.Exception("No key found = " + keyPath);
      // Reads the key's default value, which holds the full executable path.
      String defaultVal = (String)appKey.GetValue(null);
      if (defaultVal == null)
        throw new System.Exception("No key found = " + keyPath + @"\Path");
      if (!File.Exists(defaultVal))
          throw new System.Exception("Could not find EXE " + defaultVal);
      return defaultVal;
    }

    /*
     * Params:  string containing the detailed output xml of the single cue ID transaction.
     * Return: A array list
     */
    private ArrayList FileList(String xmlString)
    {
      ArrayList list = new ArrayList();
      XmlDocument info = new XmlDocument();
      info.LoadXml(xmlString);

      foreach (XmlNode node in info.SelectNodes("fileInfo/file"))
      {
        // Files marked "found" are skipped; every other status is listed.
        if (TextFromNode(node, "status") == "found") continue;
        list.Add(TextFromNode(node, "pcpath"));
      }

      return list;
    }

    private string TextFromNode(XmlNode node, string xpath)
    {
      return node.SelectSingleNode(xpath).InnerText;
    }
  }
}
