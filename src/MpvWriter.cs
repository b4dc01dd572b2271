/*
 * Writes an MPV album manifest as XML. CreateXmlFile builds a new document with a fixed manifest
 * skeleton and finds the album Foreground and the AssetList through prefixed XPath. For each image
 * it then adds a StillRef in the album and a Still asset carrying the path, both sharing one ID.
 * The second overload also adds screen and thumbnail assets and links them from the main asset as
 * renditions. PopulateNameTable must run before the XPath lookups, and AddElement resolves every
 * prefix through nameSpaceUri.
 */
using System;
using System.Collections;
using System.Xml;
using Microsoft.Win32;

namespace VeltaTro
{
	/// <summary>
	/// Writes MPV manifest file using standard (not extended) metadata
	/// </summary>
	public class MpvWriter
	{
		const string strUrlFile = "http://ns.osta.org/manifest/1.0/";
		const string strUrlMpvp = "http://ns.osta.org/mpv/presentation/1.0/";
		const string strUrlMpv = "http://ns.osta.org/mpv/1.0/";
		const string strUrlNmf = "http://ns.osta.org/nmf/1.0/";
		const string strUrlDc = "http://purl.org/dc/elements/1.1/";

		const string xpathAlbum = "file:Manifest/mpvp:Album/mpvp:Foreground";
		const string xpathAssets = "file:Manifest/mpv:AssetList";

		/// <summary>
		/// Static, so remembered files stay for the life of the process and are added on every call
		/// of the first CreateXmlFile overload.
		/// </summary>
		static ArrayList additionalFiles = new ArrayList();

		/// <summary>
		/// Not reset between documents, so a second manifest from the same writer continues the
		/// numbering.
		/// </summary>
		int imageNumber;

		XmlDocument d;
		XmlElement assetList;
		XmlElement albumList;

		XmlNamespaceManager nameMgr;

		public MpvWriter(){}

		// This file path will be included with the other files, when
		// the manifest file is created.
		public static void RememberFile(String filePath)
		{
			additionalFiles.Add(filePath);
		}

		public bool CreateXmlFile(String fileName, String title, ArrayList files)
		{
			d = new XmlDocument();
			PopulateNameTable();
			AddMpvCoreXml(title);

			albumList = (XmlElement)d.SelectSingleNode(xpathAlbum, nameMgr);
			assetList = (XmlElement)d.SelectSingleNode(xpathAssets, nameMgr);

			// The remembered files are appended to the caller's own list, which is also sorted in
			// place below.
			foreach(String f in additionalFiles.ToArray())
			{
				files.Add(f);
			}

			// Returns false without writing a file when there is nothing to list, remembered files
			// included.
			if(files.Count <= 0)
				return false;

			// Sorts the paths as strings, so album order is alphabetical by path.
			files.Sort();

			foreach(String s in files.ToArray())
				AddFile(s);
			
			// A null encoding makes XmlTextWriter write UTF-8.
			XmlTextWriter writer = new XmlTextWriter(fileName, null);
			d.Save(writer);
			writer.Close();
			return true;
		}

		public bool CreateXmlFile(String fileName, String title, ArrayList files,
								  ArrayList screen, ArrayList thumbnails)
		{
			if(files.Count <= 0)
				return false;

			d = new XmlDocument();
			PopulateNameTable();
			AddMpvCoreXml(title);

			albumList = (XmlElement)d.SelectSingleNode(xpathAlbum, nameMgr);
			assetList = (XmlElement)d.SelectSingleNode(xpathAssets, nameMgr);

			// screen and thumbnails are read at the same index as files, so both lists must be at
			// least as long as files.
			int i=0;
			foreach(String s in files.ToArray())
			{
				AddFileWithThumbnail(s, (String)screen[i], (String)thumbnails[i]);
				++i;
			}

			XmlTextWriter writer = new XmlTextWriter(fileName, null);
			d.Save(writer);
			writer.Close();
			return true;
		}

		private void AddFileWithThumbnail(String fileName, String screen, String thumbnail)
		{
			// IDs are "ID" plus the running number: image 5 gets ID5, with ID5_1 for its screen
			// copy and ID5_0 for its thumbnail.
			string id = "ID" + imageNumber.ToString();
			++imageNumber;

			string id1 = id + "_1";
			string id0 = id + "_0";

			AddToAlbum(id);
			AddAsset(screen, id1);
			AddAsset(thumbnail, id0);

			XmlElement e = AddAsset(fileName, id);
			AddRendition(e, "screen", id1);
			AddRendition(e, "thumbnail", id0);
		}

		private void AddRendition(XmlElement parent, string type, string refId)
		{
			XmlElement rendition = AddElement(parent, "mpv:Rendition");
			rendition.SetAttribute("renditionUsage", strUrlMpv, type);
			XmlElement still = AddElement(rendition, "mpv:StillRef");
			still.SetAttribute("idRef", strUrlMpv, refId);
		}

		private void AddFile(string fileName)
		{
			string imageNumberString = imageNumber.ToString();
			++imageNumber;

			AddToAlbum("ID" + imageNumberString);
			AddAsset(fileName, "ID" + imageNumberString);
		}

		private void AddToAlbum(string refId)
		{
			XmlElement StillRef = AddElement(albumList, "mpv:StillRef");
			StillRef.SetAttribute("idRef", strUrlMpv, refId);
		}

		private XmlElement AddAsset(string fileName, string refId)
		{
			XmlElement Still = AddElement(assetList, "mpv:Still");
			Still.SetAttribute("id", strUrlMpv, refId);
			XmlElement LastURL = AddElement(Still, "mpv:LastURL");
			LastURL.InnerText = fileName;

			return Still;
		}

		private void PopulateNameTable()
		{
			// Built on the document's own name table, so it must be recreated for each new
			// document.
			nameMgr = new XmlNamespaceManager(d.NameTable);
			nameMgr.AddNamespace("file", nameSpaceUri("file"));
			nameMgr.AddNamespace("mpv", nameSpaceUri("mpv"));
			nameMgr.AddNamespace("mpvp", nameSpaceUri("mpvp"));
			nameMgr.AddNamespace("nmf", nameSpaceUri("nmf"));
			nameMgr.AddNamespace("dc", nameSpaceUri("dc"));
		}

		private void AddMpvCoreXml(String title)
		{
			XmlNode Manifest = AddElement(d, "file:Manifest");

			XmlNode ManifestMetadata = AddElement(Manifest, "nmf:Metadata");
			XmlNode ManifestDescription = AddElement(ManifestMetadata, "file:ManifestProperties");
			XmlNode ProfileBag = AddElement(ManifestDescription, "file:ProfileBag");
			XmlNode Profile1= AddElement(ProfileBag, "file:Profile");
			Profile1.InnerXml = strUrlMpv;
			XmlNode Profile2 = AddElement(ProfileBag, "file:Profile");
			Profile2.InnerXml = strUrlMpvp;

			// The Foreground added at the end lands under Album, where xpathAlbum looks for it.
			XmlNode Album = AddElement(Manifest, "mpvp:Album");
			XmlNode AlbumMetadata = AddElement(Album, "nmf:Metadata");
			XmlNode AlbumDescription = AddElement(AlbumMetadata, "dc:Properties");
			XmlNode AlbumTitle = AddElement(AlbumDescription, "dc:title");
			AlbumTitle.InnerXml = title;

			AddElement(Manifest, "mpv:AssetList"); // Add AssetList
			AddElement(Album, "mpvp:Foreground"); // Add Foreground too
		}

		private XmlElement AddElement(XmlNode parent, string elementName)
		{
			// The name must contain a colon; the part before it selects the namespace and the part
			// after it is the local name, so "mpv:Still" becomes Still in the mpv namespace.
			string nameSpace = elementName.Substring(0, elementName.IndexOf(":"));
			string name = elementName.Substring(elementName.IndexOf(":") + 1);
			XmlElement el = d.CreateElement(nameSpace, name, nameSpaceUri(nameSpace));
			parent.AppendChild(el);
			return el;
		}

		/*
		 * Param:
		 * URI of namespace defined or
		 * shortname string used as a shortname for a namespace
		 * Return:
		 * Namespace URI
		 * Method:  Converts the short names to the namespace URI's.
		 */
		private string nameSpaceUri(string nameSpace)
		{
			if (nameSpace == "mpv")
				return strUrlMpv;
			if (nameSpace == "mpvp")
				return strUrlMpvp;
			if (nameSpace == "file")
				return strUrlFile;
			if (nameSpace == "dc")
				return strUrlDc;
			if (nameSpace == "nmf")
				return strUrlNmf;
			// Unknown prefixes map to an empty namespace URI.
			return "";
		}
	}
}
