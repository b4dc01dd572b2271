/*
 * Jobs 9 and 10 of shared/JOBS.md: DateChecker as the host's IDateChecker.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

namespace VeltaTro.Tests
{
  public class DateCheckerTests
  {
    [Fact]
    public void DateInfoGivesRangeAndShiftMovesEveryPhoto()
    {
      IDateChecker checker = new DateChecker();
      // Transfer's photos: two recent dates and one on 1 January 2000. The first date is therefore
      // Modified[2] and the last Modified[1], and only the 2000 date is counted as suspicious.
      checker.DateInfo = Transfer.FileInfo;
      Assert.Equal(3, checker.NumPhotos);
      Assert.Equal(Transfer.Modified[2].ToLongDateString(), checker.FirstDate);
      Assert.Equal(Transfer.Modified[1].ToLongDateString(), checker.LastDate);
      Assert.Equal(1, checker.NumSuspicious);
      Assert.True(checker.HasSuspiciousDates);

      TimeSpan shift = TimeSpan.FromDays(3);
      checker.NewFirstDate = Transfer.Format(Transfer.Modified[2] + shift);
      // Reading NewFirstDate back gives only the first 10 characters of the MM/dd/yyyy form, the
      // date without its time.
      string newFirstDate = Transfer.Format(Transfer.Modified[2] + shift).Substring(0, 10);
      Assert.Equal(newFirstDate, checker.NewFirstDate);
      // Read and written back on a day-first culture, the date stays.
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
      try
      {
        // Writing back the value just read, under a day-first culture, must not swap month and
        // day.
        checker.NewFirstDate = checker.NewFirstDate;
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }
      Assert.Equal(newFirstDate, checker.NewFirstDate);
      // Every photo moves by the same three days, so the last date moves by three days too.
      Assert.Equal((Transfer.Modified[1] + shift).ToLongDateString(), checker.NewLastDate);
      XmlDocument shifted = new XmlDocument();
      shifted.LoadXml(checker.GetDateInfoXml());
      XmlNodeList modified = shifted.SelectNodes("fileInfo/file/modified");
      for (int i = 0; i < 3; i++)
        Assert.Equal(Transfer.Format(Transfer.Modified[i] + shift), modified[i].InnerText);

      checker.FileMapping = Transfer.FileInfo;
      // AdjustPhotoDates writes the shifted dates to the files found through FileMapping; they are
      // checked as last-write times.
      checker.AdjustPhotoDates();
      for (int i = 0; i < 3; i++)
        Assert.Equal(Transfer.Modified[i] + shift, File.GetLastWriteTime(Transfer.Photo(i)));
    }

    [Fact]
    public void RecentDatesAreNotSuspicious()
    {
      IDateChecker checker = new DateChecker();
      // Dates 30 days before and 30 days after now.
      checker.DateInfo = "<fileInfo><file><modified>" + Transfer.Format(DateTime.Now.AddDays(-30)) +
        "</modified></file><file><modified>" + Transfer.Format(DateTime.Now.AddDays(30)) + "</modified></file></fileInfo>";
      Assert.Equal(2, checker.NumPhotos);
      Assert.False(checker.HasSuspiciousDates);
    }

    [Fact]
    public void CameraClockIsBadOnlyWhenFarOffEitherWay()
    {
      DateChecker checker = new DateChecker();
      // Gives the camera a time that is off from now by the given span, written in the fileInfo
      // date form.
      Func<TimeSpan, bool> bad = off =>
        checker.BadDeviceDate("<devicetime>" + Transfer.Format(DateTime.Now + off) + "</devicetime>");
      // Five minutes either way is accepted; three years either way is bad.
      Assert.False(bad(TimeSpan.FromMinutes(5)));
      Assert.False(bad(TimeSpan.FromMinutes(-5)));
      Assert.True(bad(TimeSpan.FromDays(3 * 365)));
      Assert.True(bad(TimeSpan.FromDays(-3 * 365)));
      // CameraDate holds the camera time from the last call, here the one three years back.
      Assert.StartsWith((DateTime.Now - TimeSpan.FromDays(3 * 365)).ToLongDateString(), checker.CameraDate);
    }
  }
}
