/*
 * Builds a dictionary from camera file names to PC paths out of fileInfo XML, once per process.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace VeltaTro
{
  /// <summary>
  /// Extracts file image path mapping from intents xml output.
  /// </summary>
  public class ImageMapFile
  {
    static StringDictionary map = null;

    public static StringDictionary ImageMap(String xmlString)
    {
      // After the first call the cached map is returned and xmlString is ignored.
      if (map != null)
        return map;
      
      map = new StringDictionary();
      
      XmlDocument info = new XmlDocument();
      info.LoadXml(xmlString);

      foreach (XmlNode node in info.SelectNodes("fileInfo/file"))
      {
        string camerapath = Path.GetFileName(node.SelectSingleNode("camerapath").InnerText);
        string pcpath = node.SelectSingleNode("pcpath").InnerText;

        // When two camera paths share a file name, the first pcpath wins; StringDictionary
        // lowercases its keys, so lookups ignore case.
        if (!map.ContainsKey(camerapath))
        {
          map.Add(camerapath, pcpath);
        }
      }
      return map;
    }
  }
}
