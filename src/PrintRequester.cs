/*
 * Turns a DPOF order into a print job. DpofParser yields the items, and each image of a non-index
 * item is mapped to a local path and added as a Photo with one 4x6 size entry to a BinPackData
 * object. That object is serialized as XML to a temporary file, which is passed to an external
 * printing application through AppLauncher.RunApplication.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Win32;
using HPQUTILLib;
using System.Collections.Specialized;

namespace VeltaTro
{
	public class PrintRequester : IIntentRequester
	{
		BinPackData m_BinPackerData;

		/// <summary>
		/// -1 means not yet counted. Count parses the DPOF file once, and later calls return the
		/// cached number even when given a different argument.
		/// </summary>
		int count = -1 ;
      private int ERROR_COCREATEINSTANCE_FAILURE = 875;

		public PrintRequester()
		{
			// Create a new instance of the BinPackData class.
			m_BinPackerData = new BinPackData();
		}

		public void Configure(string device) {
			// No configuration to do
		}

		public int Count(string dpofFile) {
			if (count == -1) {
				count = DpofParser.DpofCounter(dpofFile) ;
			}
			return count ;
		}

		public int SExecute(string intent, string mapFile, string cueId) {
         Execute(intent, mapFile, cueId) ;
			// Always reports 0 failures.
			return 0 ;
		}

		/// <summary>
		/// Call the various methods to create the print job file.
		/// Pass the filenames and the number of copies to photosize list so
		/// Binpack.1 can print the job.
		/// </summary>
		/// <returns>N/A</returns>
		public void Execute(string dpofFile, string mapInfo, string cueId)  
		{
			// Create a data set using the Dpof parser reading the dpof manifest.
			DpofParser parser = new DpofParser(dpofFile);

			// Return an array of dpofItems.  Each item is an image.
			ArrayList willPrint = parser.Parse();
			// With no items, nothing is written and no application is started.
			if(willPrint.Count > 0) {
				CreatePrintJob(willPrint, ImageMapFile.ImageMap(mapInfo));
			
				// Write to the xml file which will be read by Binpack.1
				string tempFile = AppLauncher.TempFile("PrintJob.xml") ;
				WriteFile(tempFile);
				string arguments = "-intent \"" + tempFile + "\"" ;

				int err = AppLauncher.RunApplication("hpqprntw", "", arguments) ;
				// Only error 875 raises an exception; other nonzero results are ignored.
				if (0 != err && ERROR_COCREATEINSTANCE_FAILURE == err) {
					throw new Exception("COM error with hpqprntw.exe - minimum install present") ;
				}
			}
		}

		// Write the binpackdata to an xml file
		public void WriteFile(string fileName)  
		{
			XmlTextWriter  writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
			XmlSerializer ser = new XmlSerializer(typeof(BinPackData));
			ser.Serialize(writer, m_BinPackerData);
			writer.Close();
		}

		// Fill the binpack data with the images listed in the dpof items.
		public void CreatePrintJob(ArrayList dpofs, StringDictionary mapHash)  
		{
			// Set up Binpackdata XML header information.
			m_BinPackerData = new BinPackData();
			m_BinPackerData.Originator = "HP Image Unloader";
			m_BinPackerData.HpLayoutPlugInName = "BinPacking.1";
			m_BinPackerData.Version = "1.1";
			OneDimUnits borders = new OneDimUnits(0.0f, UnitEnum.Millimeters);
			m_BinPackerData.WhiteBorder = borders;
	
			// Read the dpof file for image/quantity to load  "sizeToAdd" data collection 
			for(int item = 0; item < dpofs.Count; item++) {
				DpofItem dpof = (DpofItem) dpofs[item];
				// Index-print entries are skipped.
				if(!dpof.IndexPrint) {
					StringCollection images = dpof.GetImages();    
					string name = "";
					// A dpof may contain more than one image to print.
					for(int image = 0; image < images.Count; image++) {
						string path = images[image];
						name = CrackPath(path);
						// Looks up the bare name in the map; an image not in it is left out, and an
						// image listed twice becomes two separate Photo entries.
						name = mapHash[name] ;
						if (!String.IsNullOrEmpty(name)) {
							Photo photo = new Photo();
							photo.Path = name;
							// Create a PhotoSize collection of different sizes
							// of photos for each unique file name.
							PhotoSize sizeToAdd = new PhotoSize();
							// No size designation in dpof is available so print 4 x 6 size
							sizeToAdd.Quantity = dpof.Copies;
							sizeToAdd.StandardSize = PhotoSizeEnum.in4x6;
							// PhotoList is the Binpacker data list of filenames with their
							// given print sizes for each name in the 'photo list'
							photo.PhotoSizeList.Add(sizeToAdd);
							m_BinPackerData.PhotoList.Add(photo);
						}
					}
				}
			}
		}

      /// <summary>
      /// Returns what follows the last slash or backslash, so DCIM/100/IMG_1.JPG gives IMG_1.JPG. A
      /// name without separators is returned whole, since both searches give -1 and Substring(0)
      /// keeps everything.
      /// </summary>
      private string CrackPath(string arg)
		{
			int lastSlash = arg.LastIndexOf("/");
			int lastBackslash = arg.LastIndexOf(@"\");
			if(lastSlash == 0 && lastBackslash == 0) return "";
			int lastSeparator = Math.Max(lastSlash,lastBackslash);
			return arg.Substring(lastSeparator+1);
		}
	}
}
