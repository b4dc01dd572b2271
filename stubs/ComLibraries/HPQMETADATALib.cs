/*
 * Stand-in for the HPQMETADATALib COM type library of the host imaging suite, which is not in the
 * repository: only the member that DateChecker calls. SetDate writes the photo's date as the file's
 * last-write time, the date that a transfer's fileInfo reports as modified.
 */
using System;
using System.IO;

namespace HPQMETADATALib
{
  public class MetadataAccessClass
  {
    public void SetDate(string path, DateTime date)
    {
      File.SetLastWriteTime(path, date);
    }
  }
}
