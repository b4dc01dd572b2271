/*
 * Keeps Photo objects in insertion order for XML serialization, with range-checked insert and
 * remove and value equality that compares photos position by position.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace VeltaTro
{
	#region PhotoCollection

	[XmlRootAttribute(Namespace="", IsNullable=false)]
	public class PhotoCollection : CollectionBase 
	{
		public PhotoCollection() {}

		public void Add(Photo photoToAdd)
		{
			List.Add(photoToAdd);
		}

		public void Insert(int index, Photo photoToInsert)
		{
			// index may equal Count, which appends at the end.
			if(index > this.Count | index<0) {throw new ArgumentException("Argument out of range","index");}
			List.Insert(index, photoToInsert);
		}

		public void Remove(int index)
		{
			if(index > Count - 1 | index<0) {throw new ArgumentException("Argument out of range","index");}
			List.RemoveAt(index);
		}

		public Photo this[int index]
		{
			get {return (Photo) List[index];}
			set {List[index] = value;}
		}

		public override string ToString()
		{
			string s = "";
			for(int n=0; n<Count; n++)
			{
				s = s + "\r\n" + this[n].ToString();
			}
			return s;
		}
	
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;
			PhotoCollection pc = (PhotoCollection) obj;
			if(Count != pc.Count) return false;
			for(int n=0; n<Count; n++)
			{
				// Uses the Photo == operator, so equality means the same paths and size lists in
				// the same order.
				if(pc[n] != this[n]) return false;
			}
			return true;
		}

		public static bool operator==(PhotoCollection x, PhotoCollection y) 
		{
			return object.Equals(x, y);
		}

		public static bool operator!=(PhotoCollection x, PhotoCollection y) 
		{
			return !object.Equals(x, y);
		}

		public override int GetHashCode()
		{
			// Combines only the first and last photos, which is enough for equal collections to
			// hash alike; an empty collection hashes to 0.
			if(Count == 0) return 0;
			return this[Count -1].GetHashCode() ^ this[0].GetHashCode();
		}

	}
#endregion

	
}
