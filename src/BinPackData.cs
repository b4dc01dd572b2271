/*
 * Holds the input for a print-layout packer: a white border width and a list of photos with
 * requested sizes, plus a version, an originator and a plug-in name, serialized as XML.
 * OneDimUnits and TwoDimUnits keep a measurement together with its unit and convert it to whole
 * hundredths of an inch. Two-dimensional sizes are ordered so the shorter side comes first.
 * BinPackData compares instances field by field, and its static tables pair size names with sizes
 * by index.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace VeltaTro {
  /// <summary>
  /// One-dimensional units of measurement.
  /// </summary>
  [Serializable]
  public struct OneDimUnits {
    /// <summary>
    /// Kept non-negative by the Width setter, but the constructor stores the given value as it is.
    /// </summary>
    private Single _Width;
    private UnitEnum _Units;

    public OneDimUnits(Single w, UnitEnum ue)
    {
      _Width = w;
      _Units = ue;
    }

    /// <returns>String representation</returns>
    public override String ToString() {
      return String.Format("{0} {1}", _Width, _Units);
    }

    /// <summary>
    /// Width unit value for Width Units
    /// </summary>
    public float Width {

      get {
        return _Width;
      }

      set {
        // Negative widths are clamped to 0 rather than rejected.
        _Width = (value >= 0 ? value : 0);
      }
    }

    /// <summary>
    /// Units used to measure Width.
    /// </summary>
    public UnitEnum Units {

      get {
        return _Units;
      }

      set {
        _Units = value;
      }
    }

    /// <summary>
    /// Standardized format is a  32-bit integer which represents the  value in 100ths
    /// of an inch.  Because we will ultimately only use inches for the units,
    /// here we give unit values the semantic value provided.
    /// </summary>
    /// <returns>Value of box unless not given in inches or centimeters or millimeters</returns>
    public int Standardize() {
      // Stays 0 for any unit other than the three handled below, so an unrecognised unit
      // standardizes to 0.
      int rval = 0;
      switch(_Units) {
        case UnitEnum.Inches:
          // Gives hundredths of an inch, rounded to the nearest: 4 in gives 400.
          rval = Convert.ToInt32(_Width * 100.0);
          break;
        case UnitEnum.Centimeters:
          // Converts through 2.54 cm per inch: 5 cm gives 500 / 2.54 = 196.85, which rounds to 197.
          rval = Convert.ToInt32((_Width * 100.0)/2.54);
          break;
        case UnitEnum.Millimeters:
          // Uses 25.4 mm per inch in the same way: 10 mm gives 39.37, which rounds to 39.
          rval = Convert.ToInt32((_Width * 100.0)/25.4);
          break;
      }
      return rval;
    }
  }

  /// <summary>
  /// Two-dimensional units of measurement.
  /// </summary>
  [Serializable]
  public struct TwoDimUnits {
    private Single _Width;
    private Single _Height;
    private UnitEnum _Units;

    public TwoDimUnits(Single w, Single h, UnitEnum ue)
    {
      _Width = w;
      _Height = h;
      _Units = ue;
    }

    /// <summary>
    /// String representation.
    /// </summary>
    public override String ToString() {
      return String.Format("{0} x {1} {2}", _Width, _Height, _Units);
    }

    /// <summary>
    /// Width unit value (i.e. 3.0 when Size is 3.0 x 2.0 Inches)
    /// </summary>
    public float Width {

      get {
        return _Width;
      }

      set {
        _Width = (value >= 0 ? value : 0);
      }
    }

    /// <summary>
    /// Height unit value (i.e. 2.0 when Size is 3.0 x 2.0 Inches)
    /// </summary>
    public float Height {

      get {
        return _Height;
      }

      set {
        _Height = (value >= 0 ? value : 0);
      }
    }

    /// <summary>
    /// Units of measurement applied to both Width and Height.
    /// </summary>
    public UnitEnum Units {

      get {
        return _Units;
      }

      set {
        _Units = value;
      }
    }

    /// <summary>
    /// Standardized format is a small structure using 32-bit integer which represents the 
    /// height and width in 100ths of an inch.  Because we will ultimately only use inches 
    /// for the units, here we give unit values the semantic value provided.
    /// </summary>
    public Size Standardize() {
      // Both sides go through OneDimUnits.Standardize with the shared unit, so their rounding
      // matches the one-dimensional case.
      int w = new OneDimUnits(_Width, _Units).Standardize();
      int h = new OneDimUnits(_Height, _Units).Standardize();
      // Swaps so that Width is the shorter side: 3 x 2 inches becomes Size(200, 300), so portrait
      // and landscape forms of one size standardize alike.
      if (w > h) {
        int holder = h;
        h = w;
        w = holder;
      }
      return new Size(w, h);
    }
  }

  /// <summary>
  /// Container for packaging bin packing input in a standardized structure
  /// </summary>
  [XmlRoot(Namespace="", IsNullable=false)]
  public class BinPackData {

    /// <summary>Complete information about the set of photos to be printed</summary>
    /// 
    [NonSerialized]
    public static readonly TwoDimUnits [] PhotoSizeSize = new TwoDimUnits[HOW_MANY_SIZES];

    /// <summary>
    /// Translation between name of size and its item in PhotoSizeSize
    /// </summary>
    [NonSerialized]
    public static readonly String [] PhotoSizeName = new String[HOW_MANY_SIZES];

    /// <summary>
    /// Number of sizes indexed by PhotoSizeName and PhotoSizeSize
    /// </summary>
    private const int HOW_MANY_SIZES = 26;

    /// <summary>
    /// Fills both tables, indexed by PhotoSizeEnum value; the slots past the last value stay empty.
    /// Each size is given in its own unit, and Custom takes its measures from the PhotoSize.
    /// </summary>
    static BinPackData() {
      foreach (PhotoSizeEnum size in Enum.GetValues(typeof(PhotoSizeEnum))) {
        PhotoSizeName[(int) size] = size.ToString();
      }
      SetSize(PhotoSizeEnum.in2p5x3p25, 2.5f, 3.25f, UnitEnum.Inches);
      SetSize(PhotoSizeEnum.in3x4, 3, 4, UnitEnum.Inches);
      SetSize(PhotoSizeEnum.in3p5x5, 3.5f, 5, UnitEnum.Inches);
      SetSize(PhotoSizeEnum.in4x6, 4, 6, UnitEnum.Inches);
      SetSize(PhotoSizeEnum.in5x7, 5, 7, UnitEnum.Inches);
      SetSize(PhotoSizeEnum.in6x8, 6, 8, UnitEnum.Inches);
      SetSize(PhotoSizeEnum.in8x10, 8, 10, UnitEnum.Inches);
      SetSize(PhotoSizeEnum.cm6x8, 6, 8, UnitEnum.Centimeters);
      SetSize(PhotoSizeEnum.cm7x10, 7, 10, UnitEnum.Centimeters);
      SetSize(PhotoSizeEnum.cm9x13, 9, 13, UnitEnum.Centimeters);
      SetSize(PhotoSizeEnum.cm10x15, 10, 15, UnitEnum.Centimeters);
      SetSize(PhotoSizeEnum.cm13x18, 13, 18, UnitEnum.Centimeters);
      SetSize(PhotoSizeEnum.cm15x21, 15, 21, UnitEnum.Centimeters);
      SetSize(PhotoSizeEnum.cm18x24, 18, 24, UnitEnum.Centimeters);
      SetSize(PhotoSizeEnum.cm20x25, 20, 25, UnitEnum.Centimeters);
      SetSize(PhotoSizeEnum.Card, 54, 86, UnitEnum.Millimeters);
      SetSize(PhotoSizeEnum.ESize, 83, 117, UnitEnum.Millimeters);
      SetSize(PhotoSizeEnum.LSize, 89, 127, UnitEnum.Millimeters);
      SetSize(PhotoSizeEnum.L2Size, 127, 178, UnitEnum.Millimeters);
      SetSize(PhotoSizeEnum.Mutsugiri, 203, 254, UnitEnum.Millimeters);
      SetSize(PhotoSizeEnum.FullPage, 8.5f, 11, UnitEnum.Inches);
      SetSize(PhotoSizeEnum.Custom, 0, 0, UnitEnum.Inches);
    }

    static void SetSize(PhotoSizeEnum size, Single w, Single h, UnitEnum ue) {
      PhotoSizeSize[(int) size] = new TwoDimUnits(w, h, ue);
    }

    /// <summary>
    /// Set to "1.1" by the constructor; GetHashCode and ToString call methods on it, so it must not
    /// be null when they run.
    /// </summary>
    String _Version;

    String _Originator = "unknown";

    String _PlugInName = "BinPacking.1";

    /// <summary>
    /// A struct, so an unset border is width 0 with the default UnitEnum value.
    /// </summary>
    OneDimUnits _WhiteBorder;

    /// <summary>
    /// Created together with the instance and exposed without a setter, so callers fill this
    /// collection rather than replace it.
    /// </summary>
    PhotoCollection _PhotoList = new PhotoCollection();

    /// <summary>
    /// Constructor to set version number so BinPackData instance knows which version
    /// it is producing
    /// </summary>
    public BinPackData() {
      // Fixes the format version at construction; during XML deserialization, the Version setter
      // then replaces it with whatever value the XML holds.
      _Version = "1.1";
    }
    
    /// <value>XML File Version</value>
    public String Version {
      get {return _Version;}
      set {_Version = value;}
    }

    /// <summary>
    /// The client app (e.g. EaseOfUseVirtualBinClient) which invoked the layout plug-in.
    /// Set when data structure is initially created.
    /// </summary>
    public String Originator {
      get {return _Originator;}
      set {_Originator = value;}
    }

    /// <summary>
    /// The ProgID for a layout plug-in that knows how to parse this data structure
    /// </summary>
    public String HpLayoutPlugInName {
      get {return _PlugInName;}
      set {_PlugInName = value;}
    }

    /// <summary>
    /// OneDimUnits Class representing the distance from the border of the 2x2 or 2x3
    /// </summary>
    public OneDimUnits WhiteBorder {
      get {return _WhiteBorder;}
      set {_WhiteBorder = value;}
    }

    /// <summary>
    /// List of all photos, their name, size requested, and (optionall) number of 
    /// Copies (default=1) for individually selected images in Easy Visual Album.
    /// </summary>
    public PhotoCollection PhotoList {
      get {
        return _PhotoList;
      }
    }

    /// <summary>
    /// String representation of everything in structure.
    /// </summary>
    /// <returns>Everything in the structure, in textual format.</returns>
    public override string ToString()
    {
      // Header fields are separated by CR LF; the photo list's own text is appended directly after
      // the border, with no separator.
      String s = String.Format("Version: {0}\r\nOriginator: {1}\r\nPlugInName: {2}", 
        Version.ToString(), Originator.ToString(), HpLayoutPlugInName.ToString()); 
      s += "\r\nWhiteBorder: ";
      s += WhiteBorder.ToString();
      s += PhotoList.ToString();
      return s;
    }

    /// <summary>
    /// Test for structural equality, used by the test code
    /// </summary>
    /// <param name="obj">Potential duplicate object structure</param>
    /// <returns>True if duplicate, false if not</returns>
    public override bool Equals(Object obj) {
      // Requires an exact type match, so an instance of a derived type never equals a base
      // instance even when the fields agree.
      if (obj == null || GetType() != obj.GetType()) return false;
      BinPackData cmp = (BinPackData) obj;

      if (Version != cmp.Version) return false;
      if (Originator != cmp.Originator) return false;
      if (HpLayoutPlugInName != cmp.HpLayoutPlugInName) return false;
      // OneDimUnits defines no Equals of its own, so the default struct comparison of width and
      // units applies.
      if (!WhiteBorder.Equals(cmp.WhiteBorder)) return false;
      if (PhotoList != cmp.PhotoList) return false;

      return true;
    }

    /// <summary>
    /// Test for equality, used by the test code.
    /// </summary>
    /// <param name="x">First instance to compare</param>
    /// <param name="y">Second instance to compare</param>
    /// <returns>True if structurally equal, false otherwise</returns>
    /// <remarks>
    /// String equality is handled as var1 == var2 instead of String.Compare( var1, var2 ) == 0,
    /// as recommended in the “Design Guidelines for Class Library Developers”.
    /// </remarks>
    public static bool operator== (BinPackData x, BinPackData y) {
      // Delegates to Equals, so == means equal fields rather than the same object; two nulls are
      // equal and a null never equals an instance.
      return Object.Equals(x, y);
    }

    /// <summary>
    /// Test for non-equality
    /// </summary>
    /// <param name="x">First instance to compare</param>
    /// <param name="y">Second instance to compare</param>
    /// <returns>False if structurally equal, true otherwise</returns>
    public static bool operator!= (BinPackData x, BinPackData y) {
      return !Object.Equals(x, y);
    }

    /// <summary>
    /// Provide a hash code, since a class that overloads the equality operator needs to 
    /// provide a hashing function
    /// </summary>
    /// <returns>A reasonably-distributed hash code (xor of hash codes on each data member)</returns>
    public override int GetHashCode() {
      // XOR of the member hashes keeps equal instances hashing alike, since each part comes from a
      // field that Equals compares.
      return
        Version.GetHashCode()
        ^ Originator.GetHashCode()
        ^ HpLayoutPlugInName.GetHashCode()
        ^ WhiteBorder.GetHashCode()
        ^ PhotoList.GetHashCode();
    }

  }

}
