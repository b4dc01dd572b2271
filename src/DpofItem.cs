/*
 * Holds one DPOF print job: a copy count that its setter keeps at one or more, an index-print
 * flag, and the image paths in the order they were added.
 */
using System;
using System.Collections.Specialized;

namespace VeltaTro
{
  public class DpofItem
  {
    int m_Copies;
    bool m_IndexPrint;
    StringCollection m_Images;

    /*
     * Constructors
     */

    public DpofItem()
    {
      m_Copies = 1;
      m_IndexPrint = false;
      m_Images = new StringCollection();
    }

    public DpofItem(int argCopies, bool argIndexPrint)
    {
      // Stores the count as given, without the setter's rule that turns counts of zero or less
      // into 1.
      m_Copies = argCopies;
      m_IndexPrint = argIndexPrint;
      m_Images = new StringCollection();
    }

    public void AddImage(string imagePath)
    {
      m_Images.Add(imagePath);
    }

    public StringCollection GetImages()
    {
      // Returns the live collection, so changes the caller makes show up in the item.
      return m_Images;
    }

    /*
     * Accessors
     */
    public int Copies
    {
      get
      {
        return m_Copies;
      }
      set
      {
        // Zero or negative counts become 1, so a count set through this property always prints at
        // least once.
        if (value <= 0)
        {
          m_Copies = 1;
        }
        else
        {
          m_Copies = value;
        }
      }
    }

    public bool IndexPrint
    {
      get
      {
        return m_IndexPrint;
      }
      set
      {
        m_IndexPrint = value;
      }
    }

    public override string ToString()
    {
      string returnstr = "Item Quantity: " + m_Copies + "  Index: " + m_IndexPrint;
      StringEnumerator enumstrlist = m_Images.GetEnumerator();
      enumstrlist.Reset();
      while (enumstrlist.MoveNext())
      {
        returnstr += "\n" + enumstrlist.Current;
      }
      return returnstr;
    }
  }
}
