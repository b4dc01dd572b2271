/*
 * Reads DPOF print-order text line by line and turns each job into a DpofItem with its copy count,
 * index-print flag and image paths. It also totals, separately, how many prints the text asks for.
 * Parse works on the text given to the constructor; DpofCounter works on text passed to it
 * directly.
 */
using System;
using System.Collections;
using System.IO;

namespace VeltaTro
{
  public class DpofParser
  {
    public static readonly string DPOF_JOB = "[JOB]";
    public static readonly string DPOF_QUANTITY = "PRT QTY";
    public static readonly string DPOF_TYPE = "PRT TYP";
    public static readonly string DPOF_IMAGE = "IMG SRC";

    string m_DpofFile;

    /*
     * Constructors
     */

    protected DpofParser()
    {
    }

    /*
     * Param:   Original DPOF input
     */
    public DpofParser(string dpofPath)
    {
      m_DpofFile = dpofPath;
    }

    /*
     * Return:  ArrayList containing units of printing work
     */
    public ArrayList Parse()
    {
      // The constructor's string is read as the DPOF text itself, not opened as a file.
      return DpofLineIterator(new StringReader(m_DpofFile));
    }

    private ArrayList DpofLineIterator(StringReader reader)
    {
      ArrayList returnarray = new ArrayList();
      bool jobfound = false;
      bool imageFound = false;
      DpofItem newjob = new DpofItem();

      while (reader.Peek() > -1)
      {
        string line = reader.ReadLine();

        // Lines before the first [JOB] header are skipped, and so is that header line itself.
        if (!jobfound)
        {
          if (line.IndexOf(DPOF_JOB) >= 0)
            jobfound = true;
          continue;
        }

        if (line.IndexOf(DPOF_JOB) >= 0)
        {
          jobfound = true;
          // A new header closes the current job only if it has collected at least one image;
          // otherwise that job's fields carry over into the next job.
          if (imageFound)
          {
            returnarray.Add(newjob);
            newjob = new DpofItem();
            imageFound = false;
          }
        }

        /*
         * PRT QTY field 
         */
        if (line.IndexOf(DPOF_QUANTITY) >= 0)
        {
          // Expects exactly one '=': "PRT QTY = 3" sets 3 copies, and a value that is not a number
          // falls back to 1.
          string [] temp = line.Split(new Char[]{'='});
          if (temp.GetLength(0)==2)
          {
            try
            {
              newjob.Copies = Int32.Parse(temp[1].Trim());
            }
            catch (System.FormatException)
            {
              newjob.Copies = 1;
            }
          }
          if (newjob.Copies==0)
          {
            newjob.Copies = 1;
          }
        }

        /*
         * PRT TYP field
         */
        if (line.IndexOf(DPOF_TYPE) >= 0)
        {
          string [] temp = line.Split(new Char[]{'='});
          if (temp.GetLength(0)==2)
          {
            string type = temp[1].Trim();
            // Only the exact value IDX marks an index print; any other type clears the flag.
            if (type.CompareTo("IDX")==0) 
            {
              newjob.IndexPrint = true;
            }
            else
            {
              newjob.IndexPrint = false;
            }
          }
        }

        /*
         * IMG SRC field
         */
        if (line.IndexOf(DPOF_IMAGE) >= 0)
        {
          string [] temp = line.Split(new Char[]{'='});
          if (temp.GetLength(0)==2)
          {
            string imagepath = temp[1].Trim();
            // The value must hold exactly one quoted path: IMG SRC = "a/b.jpg" splits into three
            // parts with the path in the middle, and unquoted values are ignored.
            temp = imagepath.Split(new Char[]{'"'});
            if (temp.GetLength(0)==3)
            {
              newjob.AddImage(temp[1].Trim());
              imageFound = true;
            }
          }
        }
      }

      // The last job is kept if it has an image, as a header keeps the ones before it.
      if (imageFound)
        returnarray.Add(newjob);

      return returnarray;
    }

    public static int DpofCounter(string dpofFile)
    {
      StringReader reader = new StringReader(dpofFile);
      int nPrintImages = 0;
      // Copies default to 1 and reset at each [JOB], so each image counts once unless a quantity
      // line comes before it.
      int copies = 1;
      while (reader.Peek() > -1)
      {
        string line = reader.ReadLine();
        if (line.IndexOf(DPOF_JOB) >= 0)
        {
          copies = 1;
          continue;
        }
        if (line.IndexOf(DPOF_QUANTITY) >= 0)
        {
          string [] temp = line.Split(new Char[]{'='});
          if (temp.GetLength(0)==2)
          {
            try
            {
              // A quantity of 0 is kept here, so a job with quantity 0 adds nothing to the total.
              copies = Int32.Parse(temp[1]);
            }
            catch (System.FormatException)
            {
              copies = 1;
            }
          }
          continue;
        }
        if (line.IndexOf(DPOF_IMAGE) >= 0)
        {
          // Each image line adds the current copy count: a job with quantity 3 and two images adds
          // 6.
          nPrintImages += copies;
          continue;
        }
      }
      return nPrintImages;
    }
  }
}
