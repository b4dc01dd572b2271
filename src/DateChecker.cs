/*
 * Checks the capture dates of a set of photos and lets them be shifted as a block. Assigning
 * DateInfo with fileInfo XML records the earliest and latest modified dates and counts suspicious
 * ones. Setting NewFirstDate moves the range while keeping its length. GetDateInfoXml or
 * AdjustPhotoDates then apply the same offset to every photo; AdjustPhotoDates writes it into each
 * image file through the metadata COM object. All state lives in one static DateCheckerData, so
 * every instance shares it, and DateInfo must be set before the other members are read.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Xml;

namespace VeltaTro
{
  /// <summary>
  /// Internal representation of date range and existing suspicious dates
  /// </summary>
  public class DateCheckerData
  {
    public string dateInfo;
    public string fileMapping;
    public DateTime cameraDate;
    public DateTime firstDate;
    public DateTime lastDate;
    public DateTime newFirstDate;
    public DateTime newLastDate;
    public int numSuspicious;
    public int numPhotos;
    public ArrayList suspicious = new ArrayList();
  }

  /// <summary>
  /// Suspicious date checker
  /// </summary>
  /// <remarks>
  ///  If a newly captured photo is accidentally given a very old or very new date and time.
  ///  Prior to this change, almost all instances of digital devices have had no proper way of 
  ///  informing a user of this problem. Most devices in current production now inform users 
  ///  that the clock appears to have been reset but offer no way of fixing it. Since so much 
  ///  depends on accurate Date Stamps, EOU Puts this right!
  /// </remarks>
  public class DateChecker : IDateChecker
  {
    /// <summary>
    /// Static, so all DateChecker instances read and change the same data.
    /// </summary>
    static DateCheckerData data = null;

    public DateChecker()
    {
      if (data == null)
      {
        data = new DateCheckerData();
      }
      sixMonths = TimeSpan.FromDays(182);
      futureDate = DateTime.MaxValue;
      oldDate = DateTime.MinValue;
      deviceThreshold = TimeSpan.FromDays(1);
    }

    public string DateInfo
    {
      get
      {
        return data.dateInfo;
      }
      set
      {
        UpdateDateInfo(value);
      }
    }

    public bool HasSuspiciousDates
    {
      get
      {
        return (data.numSuspicious != 0) ;
      }
    }

    public int NumSuspicious
    {
      get
      {
        return data.numSuspicious;
      }
    }

    public int NumPhotos
    {
      get
      {
        return data.numPhotos;
      }
    }

    public string CameraDate
    {
      get
      {
        return DateTimeString(data.cameraDate);
      }
      set
      {
        data.cameraDate = ReadDateTime(value);
      }
    }

    public string SystemDate
    {
      get
      {
        return DateTimeString(DateTime.Now);
      }
    }

    public string FirstDate
    {
      get
      {
        return DateString(data.firstDate);
      }
    }

    public string LastDate
    {
      get
      {
        return DateString(data.lastDate);
      }
    }
   
    public string NewFirstDate
    {
      get
      {
        // Month first, as the setter reads it, whatever the culture.
        return data.newFirstDate.ToString("d", CultureInfo.InvariantCulture);
      }
      set 
      {
        ChangeDateRange(value);
      }
    }
 
    public string NewLastDate
    {
      get
      {
        return DateString(data.newLastDate);
      }
    }

    public string FileMapping
    {
      set
      {
        data.fileMapping = value;
      }
    }

    private const string datePattern = "MM/DD/YYYY HH:MM:SS";
    private TimeSpan deviceThreshold;
    private TimeSpan sixMonths;
    private DateTime oldDate , futureDate;

    public void AdjustPhotoDates()
    {
      AdjustAllPhotoDates();
    }

    public bool BadDeviceDate(string deviceTime)
    {
      return IsBadDeviceDate(deviceTime);
    }

    private bool IsSuspiciousDate(DateTime date)
    {
      // A date counts as suspicious when it lies more than sixMonths before the current time;
      // future dates give a negative span and never count.
      return ((DateTime.Now - date) > sixMonths);
    }

    private bool IsBadDeviceDate(string deviceTime)
    {
      XmlDocument deviceDate = new XmlDocument();
      deviceDate.LoadXml(deviceTime);

      // The root element holds the camera time text, which goes through the CameraDate setter so
      // that it is parsed and stored in data.cameraDate.
      CameraDate = deviceDate.DocumentElement.InnerXml;
      TimeSpan timeDifference = DateTime.Now - data.cameraDate;
      // Flags the camera clock when it is off by more than deviceThreshold in either direction,
      // ahead or behind.
      return (timeDifference > deviceThreshold || timeDifference < -deviceThreshold);
    }

    private void AdjustAllPhotoDates()
    {
      try
      {
        XmlDocument info = new XmlDocument();
        info.LoadXml(data.dateInfo);

        // The offset the user chose: if the new first date is three days after the old one, every
        // photo moves three days forward and keeps its spacing.
        TimeSpan difference = data.newFirstDate - data.firstDate;
        HPQMETADATALib.MetadataAccessClass metadata = new HPQMETADATALib.MetadataAccessClass();

        // ImageMapFile caches its first result, so the mapping that was passed on the first call
        // in the process is the one used here.
        StringDictionary map = ImageMapFile.ImageMap(data.fileMapping);
        foreach (XmlNode fileNode in info.SelectNodes("fileInfo/file"))
        {
          string image = fileNode.SelectSingleNode("camerapath").InnerText;
          // Camera paths are reduced to the file name before the lookup, because the map is keyed
          // by file name only.
          image = map[Path.GetFileName(image)];

          string modified = fileNode.SelectSingleNode("modified").InnerText;

          DateTime newTime = ReadDateTime(modified) + difference;
          metadata.SetDate(image, newTime);
        }
      }
      catch (Exception e)
      {
        // Wraps any failure in a plain Exception with this prefix, so callers see the message but
        // not the original exception type.
        throw(new Exception("DataChecker.AdjustAllPhotoDates: " + e.Message));
      }
    }

    public string GetDateInfoXml()
    {
      XmlDocument info = new XmlDocument();
      info.LoadXml(data.dateInfo);

      // Uses the same offset as AdjustAllPhotoDates, but only rewrites a copy of the XML and
      // leaves the image files untouched.
      TimeSpan difference = data.newFirstDate - data.firstDate;
      foreach (XmlNode node in info.SelectNodes("fileInfo/file/modified"))
      {
        DateTime modified = ReadDateTime(node.InnerText);
        node.InnerText = ToDateTimeString(modified + difference);
      }

      return info.OuterXml;
    }

    private void UpdateDateInfo(string xml)
    {
      data.dateInfo = xml;
      XmlDocument info = new XmlDocument();
      info.LoadXml(xml);

      // Seeds the earliest date with futureDate and the latest with oldDate so that the first real
      // date replaces both; with no modified nodes they keep these seeds and NumPhotos is 0.
      data.firstDate = futureDate;
      data.lastDate = oldDate;
      data.numSuspicious = 0;

      foreach (XmlNode node in info.SelectNodes("fileInfo/file/modified"))
      {
        DateTime modified = ReadDateTime(node.InnerXml);
        if (modified > data.lastDate)
        {
          data.lastDate = modified;
        }
        if (modified < data.firstDate)
        {
          data.firstDate = modified;
        }
        if (IsSuspiciousDate(modified))
        {
          data.numSuspicious++;
        }
      }

      data.newFirstDate = data.firstDate;
      data.newLastDate = data.lastDate;
      data.numPhotos = info.SelectNodes("fileInfo/file/modified").Count;
    }

    private void ChangeDateRange(string newFirstDate)
    {
      data.newFirstDate = ReadDateTime(newFirstDate);
      // Keeps the span: the new last date is the new first date plus the original gap between the
      // last and first dates.
      TimeSpan difference = data.lastDate - data.firstDate;
      data.newLastDate = data.newFirstDate + difference;
    }

    private static string ToDateTimeString(DateTime date)
    {
      DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
      dtfi.FullDateTimePattern = datePattern;
      // Formats in the invariant general form, month/day/year followed by 24-hour time, which
      // ReadDateTime parses back.
      return date.ToString(dtfi);
    }

    private static string DateTimeString(DateTime date)
    {
      return DateString(date) + " " + date.ToShortTimeString();
    }

    private static string DateString(DateTime date)
    {
      return date.ToLongDateString();
    }

    private static DateTime ReadDateTime(string dateString)
    {
      // A new DateTimeFormatInfo is culture-independent, so parsing reads the month before the day
      // whatever the machine culture.
      DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
      dtfi.FullDateTimePattern = datePattern;
      return DateTime.Parse(dateString, dtfi);
    }
  }
}
