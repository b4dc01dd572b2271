/*
 * Describes one printable image as a path plus a list of requested sizes and quantities. Photo and
 * PhotoSize both define value equality, so two photos are equal only when their paths match and
 * their size lists match entry by entry.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;
using HPQUTILLib;

namespace VeltaTro
{
	#region Photo
	[Serializable()]
	public class Photo
	{
		private string _Path;
		/// <summary>
		/// Created along with the photo and exposed without a setter; callers such as
		/// PrintRequester add entries to it.
		/// </summary>
		private PhotoSizeCollection _PhotoSizeList = new PhotoSizeCollection();


		public string Path
		{
			get{return _Path;}
			set{_Path = value;}
		}

		public PhotoSizeCollection PhotoSizeList
		{
			get{return _PhotoSizeList;}
		}

		public override string ToString() 
		{
			// Path must be set before this is called, otherwise calling ToString on the null _Path
			// throws.
			return string.Format("\r\npath = {0}{1}",
				_Path.ToString(),
				_PhotoSizeList.ToString());			
		}
	
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;
			Photo p = (Photo) obj;
			return Path == p.Path && PhotoSizeList == p.PhotoSizeList;
		}

		public static bool operator==(Photo x, Photo y) 
		{
			return object.Equals(x, y);
		}
		public static bool operator!=(Photo x, Photo y) 
		{
			return !object.Equals(x, y);
		}

		public override int GetHashCode()
		{
			// Hashes only Path, which stays consistent with Equals because equal photos share a
			// path.
			return Path.GetHashCode();
		}
	}
	#endregion

	[Serializable()]
	public class PhotoSize : ICloneable
	{
		private PhotoSizeEnum _StandardSize;
		private TwoDimUnits _CustomSize;
		private int _Quantity;

		public PhotoSize()
		{
			// Defaults to the first enum value with a quantity of 0.
			_StandardSize = PhotoSizeEnum.in2p5x3p25;
			_CustomSize = new TwoDimUnits();
			_Quantity = 0;
		}

		public object Clone()
		{
			PhotoSize clone = new PhotoSize();
			clone.StandardSize = this.StandardSize;
			clone.CustomSize = this.CustomSize;
			clone.Quantity = this.Quantity;
			return clone;
		}

		public PhotoSizeEnum StandardSize
		{
			get	{return _StandardSize;}
			set	{_StandardSize = value;}
		}

		public TwoDimUnits CustomSize
		{
			get	{return _CustomSize;}
			set	{_CustomSize = value;}
		}

		public int Quantity
		{
			get	{return _Quantity;}
			// Negative values are stored as 0, so setting -3 gives 0.
			set	{_Quantity = (value>= 0) ? value : 0;}
		}

		public override string ToString() 
		{	
			// The enum's integer value indexes BinPackData.PhotoSizeName, so in4x6 with quantity 2
			// gives "[2] " followed by entry 3 of that list. CustomSize is appended only for
			// Custom.
			string s = string.Format("[{0}] {1}",_Quantity.ToString(), BinPackData.PhotoSizeName[(int)StandardSize].ToString());
			if(_StandardSize == PhotoSizeEnum.Custom)
			{
				s = s + " " + _CustomSize.ToString();
			}
			return s;	
		}
	
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;
			PhotoSize ps = (PhotoSize) obj;
			return StandardSize == ps.StandardSize &&
				   CustomSize.Equals(ps.CustomSize) &&
				   Quantity == ps.Quantity ;
		}

		public static bool operator==(PhotoSize x, PhotoSize y) 
		{
			return object.Equals(x, y);
		}

		public static bool operator!=(PhotoSize x, PhotoSize y) 
		{
			return !object.Equals(x, y);
		}

		public override int GetHashCode()
		{
			return (int) StandardSize ^ Quantity;
		}
	}
}
