/*
 * Holds the PhotoSize entries of one Photo, with range-checked insert and remove, order-sensitive
 * value equality and a Clone that clones every entry.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using Microsoft.Win32;
using HPQUTILLib;

namespace VeltaTro
{
	[XmlRootAttribute(Namespace="", IsNullable=false)]
	public class PhotoSizeCollection : CollectionBase, ICloneable
	{
		public PhotoSizeCollection() {}

		public object Clone()
		{
			PhotoSizeCollection clone = new PhotoSizeCollection();
			for(int n=0; n<Count; n++)
			{
				// Each element is copied with PhotoSize.Clone, so changing the StandardSize or
				// Quantity of a cloned entry leaves the original untouched.
				clone.Add((PhotoSize) this[n].Clone());
			}
			return clone;
		}

		public void Add(PhotoSize sizeToAdd)
		{
			List.Add(sizeToAdd);
		}

		public void Insert(int index, PhotoSize sizeToInsert)
		{
			// index may equal Count to append; a value below 0 or above Count throws
			// ArgumentException.
			if(index > this.Count | index<0) {throw new ArgumentException("Argument out of range","index");}
			List.Insert(index, sizeToInsert);
		}

		public void Remove(int index)
		{
			if(index > Count - 1 | index<0) {throw new ArgumentException("Argument out of range","index");}
			List.RemoveAt(index);
		}

		public PhotoSize this[int index]
		{
			get {return (PhotoSize) List[index];}
			set {List[index] = value;}
		}

		public override string ToString()
		{
			string s = "";
			for(int n=0;n<Count; n++)
			{
				s = s + "\r\n" + this[n].ToString();
			}
			return s;
		}
	
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;
			PhotoSizeCollection pc = (PhotoSizeCollection) obj;
			if(Count != pc.Count) return false;
			for(int n=0; n<Count; n++)
			{
				// Compares entries through the PhotoSize == operator, which checks standard size,
				// custom size and quantity at each position.
				if(pc[n] != this[n]) return false;
			}
			return true;
		}

		public static bool operator==(PhotoSizeCollection x, PhotoSizeCollection y) 
		{
			return object.Equals(x, y);
		}

		public static bool operator!=(PhotoSizeCollection x, PhotoSizeCollection y) 
		{
			return !object.Equals(x, y);
		}

		public override int GetHashCode()
		{
			if(Count == 0) return 0;
			// Uses only the first and last entries; an empty collection gives 0.
			return this[Count -1].GetHashCode() ^ this[0].GetHashCode();
		}

	}
}
