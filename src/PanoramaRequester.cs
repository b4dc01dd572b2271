/*
 * Groups an intent's files into panorama sequences by panid, then stitches each sequence by
 * writing a definition file and running an external stitching program found through the registry.
 * SetStitchingType picks the program once per Execute, Count builds the list of sequences, and
 * ExecuteStitching hands each sequence to one of two builders. Both builders fill the shared doc
 * field and write it to the single panXmlFile path. ExecutePanoApp blocks until the program exits,
 * so sequences run one after another and each one safely overwrites the definition file. Sequences
 * that fail add to failures, which SExecute returns.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Globalization;
using System.Security;
using Microsoft.Win32;
using HPQUTILLib ;
using System.IO;
using HPQMETADATALib;

namespace VeltaTro
{
	public class PanoramaRequester : IIntentRequester
	{
		enum TStitchingType {STITCH_ARCSOFT = 300, STITCH_HP = 301, NO_STITCH = 302} ;
		/// <summary>
		/// Both keys are read under HKEY_LOCAL_MACHINE. The key's existence alone selects the
		/// program, and the same key later supplies its version and executable name.
		/// </summary>
		const string PMKKey			= "SOFTWARE\\ArcSoft\\Panorama Maker\\XML_Import"  ;
		/// <summary>
		/// Checked before PMKKey, so when both keys exist this one wins.
		/// </summary>
		const string HpBaseKey		= "SOFTWARE\\MellaDor\\DigitalImaging\\Panorama Stitching\\XML_Import"  ;
		/// <summary>
		/// Read as a string and parsed as a number; LookupApplication requires at least 2 under
		/// PMKKey and at least 1 under HpBaseKey.
		/// </summary>
		const string versionKey		= "XmlVersion" ;
		/// <summary>
		/// Under HpBaseKey this value holds only a file name, which is joined to the AppFolder
		/// value; under PMKKey it is used as the full path.
		/// </summary>
		const string appPathKey		= "AppName" ;

		static string cr			= Environment.NewLine;

		/// <summary>
		/// Distinct panid values in first-seen order. Count rebuilds this list, so Execute must
		/// call Count before looping over it.
		/// </summary>
		private ArrayList sequences ;
		/// <summary>
		/// Never reset, so on a reused instance SExecute returns the total across all earlier runs.
		/// Exceptions caught in Execute do not add to it.
		/// </summary>
		private int failures		= 0 ;
		/// <summary>
		/// One definition file path shared by every sequence; each builder overwrites it right
		/// before ExecutePanoApp passes it to the program.
		/// </summary>
		private string panXmlFile	= AppLauncher.TempFile("Panorama.XML") ;
		/// <summary>
		/// CreateArcsoftStitchingXml finds the printlist/parameters and printlist/files elements of
		/// this skeleton by XPath, so renaming them breaks those lookups.
		/// </summary>
		private string xmlArcsoftBase = "<?xml version='1.0' encoding='utf-8' ?>" + cr +
			"<printlist version='2'>"  +
			"\t<parameters/>" +
			"\t<files/>" + cr +
			"</printlist>" ;
		/// <summary>
		/// CreateHPStitchingXml looks up the PanoramaDefinition/parameters and
		/// PanoramaDefinition/files elements of this skeleton.
		/// </summary>
		private string xmlHPBase = "<?xml version='1.0' encoding='utf-8' ?>" + cr +
			"<PanoramaDefinition xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema' Version='1.0'>" + cr +
			"\t<parameters>" + cr +
			"\t</parameters>" + cr +
			"\t<files/>" + cr +
			"</PanoramaDefinition>" ;
		/// <summary>
		/// Starts as NO_STITCH, so ExecuteStitching and LookupApplication throw unless
		/// SetStitchingType has found one of the two registry keys first.
		/// </summary>
		private TStitchingType StitchType = TStitchingType.NO_STITCH ;
		/// <summary>
		/// This fragment and the ones below become the inner markup of named child elements through
		/// NewNode, so each must stay well-formed XML.
		/// </summary>
		private string xmlRegistration = "\t<showui>true</showui>" ;
		private string xmlWelcome = "\t<showui>false</showui>" ;
		/// <summary>
		/// {0} receives the number of photos, giving one row with one column per photo; for
		/// example, 4 photos give width 4 and height 1.
		/// </summary>
		private string xmlLayout = "\t<showui>false</showui>" +
			"\t<width>{0}</width>" +
			"\t<height>1</height>" +
			"\t<horizwrap>false</horizwrap>" +
			"\t<cameralens>Automatic</cameralens>" +
			"\t<outputsize>Original</outputsize>" ;
		private string xmlSelection = "   <showui>false</showui>" +
			"   <autonext>true</autonext>" ;
		private string xmlConfirm = "\t<showui>true</showui>" +
			"\t<autocrop>true</autocrop>" +
			"\t<autoexposure>true</autoexposure>" +
			"\t<exitoncancel>close</exitoncancel>" ;
		/// <summary>
		/// {0} is the output folder and {1} is the output file name chosen in
		/// CreateArcsoftStitchingXml.
		/// </summary>
		private string xmlSave = "\t<showui>false</showui>" + cr +
			"\t<outputfolder>{0}</outputfolder>" +
			"\t<outputfile>{1}</outputfile>" +
			"\t<outputfiletype>JPG</outputfiletype>" +
			"\t<jpegquality>90</jpegquality>" ;
		/// <summary>
		/// {0} is the layout width taken from the intent. Height is fixed at 1, which matches the
		/// rejection of taller layouts in ExecuteHPStitching.
		/// </summary>
		private string xmlHpLayout = "\t<width>{0}</width>" +
			"\t<height>1</height>" +
			"\t<exposureadj>false</exposureadj>" +
			"\t<autocrop>true</autocrop>" +
			"\t<direction>left-to-right</direction>" +
			"\t<orientation>horizontal</orientation>" +
			"\t<startposition>top-left</startposition>" ;
		/// <summary>
		/// Uses the same placeholders as xmlSave, filled in CreateHPStitchingXml with the folder
		/// and a file name not yet present there.
		/// </summary>
		private string xmlHpSave = "\t<outputfolder>{0}</outputfolder>" +
			"\t<outputfile>{1}</outputfile>" +
			"\t<outputfiletype>JPG</outputfiletype>" +
			"\t<jpgquality>90</jpgquality>" ;
		/// <summary>
		/// Shared by both builders and by NewNode. NewNode creates elements from this document, so
		/// any parent it receives must belong to it. Local variables named doc in other methods
		/// hide this field.
		/// </summary>
		private XmlDocument doc = new XmlDocument() ;
		/// <summary>
		/// Resource ids passed to GetLocalString to get message text.
		/// </summary>
		private int IDS_PANO_EXCEPTION	= 5402;
		private int IDS_NO_STITCHING_SW	= 5403;
		private int IDS_XML_PROBLEM		= 5404;
		private int IDS_PANO_REG_ERR	= 5405;
		private int IDS_PANO_RESTITCH	= 5406;
		private int IDS_PANO_PSA_FAIL	= 5407;
		private int IDS_TITLE			= 3214;

      public PanoramaRequester()
		{
		}

		/// <summary>
		/// SetStitchingType must run before anything that reads StitchType. The first exception
		/// stops all remaining sequences and shows a single message box. An intent without panid
		/// entries does nothing, even when no stitching program is installed.
		/// </summary>
		public void Execute(string intent, string mapInfo, string cueId)
		{
         try {
				SetStitchingType() ;
            Count(intent) ;

				// Maps a bare file name to the path that is handed to the stitching program.
				StringDictionary fileMapping = ImageMapFile.ImageMap(mapInfo) ;

				foreach (string  panId in sequences) {
					ExecuteStitching(intent, panId, fileMapping) ;
            }
         } catch (Exception e) {
            ISystem system = new SystemClass() ;
            MessageBox.Show(system.GetLocalString(IDS_PANO_EXCEPTION) + e.Message, 
					system.GetLocalString(IDS_TITLE)) ;
         }
		}

		public void Configure(String device)
		{
			return ;
		}

		/// <summary>
		/// Several files share one panid, so duplicates are skipped: files tagged A, A, B, A give
		/// sequences [A, B] and a result of 2. Intent text that is not well-formed XML makes
		/// LoadXml throw.
		/// </summary>
		public int Count(string intent)
		{
         sequences = new ArrayList() ;
			XmlDocument doc = new XmlDocument() ;
			doc.LoadXml(intent) ;
			string xpath = "/intents/file/intent/panorama/panid" ;

			foreach (XmlNode node in  doc.SelectNodes(xpath)) {
				string panId = node.InnerXml ;
				if (-1 == sequences.IndexOf(panId)) {
					sequences.Add(panId) ;
            }
			}
			return sequences.Count ;
		}

		/// <summary>
		/// Returns failures, which counts only sequences that reached a failure branch, not an
		/// exception that stopped Execute.
		/// </summary>
		public int SExecute(string intent, string  mapFile, string  cueId)
		{
			Execute(intent, mapFile, cueId) ;
			return failures ;
		}

		/// <summary>
		/// With NO_STITCH the exception reaches the catch in Execute, so the first sequence ends
		/// the whole run.
		/// </summary>
		void ExecuteStitching(string intent, string panId, StringDictionary fileMapping) {
			if (StitchType == TStitchingType.STITCH_ARCSOFT)
				ExecuteArcsoftStitching(intent, panId, fileMapping) ;
			else if (StitchType == TStitchingType.STITCH_HP)
				ExecuteHPStitching(intent, panId, fileMapping) ;
			else {
				ISystem system = new SystemClass() ;
				throw new Exception(system.GetLocalString(IDS_NO_STITCHING_SW));
			}
		}

		/// <summary>
		/// Collects every file tagged with panId, maps it to its path and sorts the paths as
		/// strings, so the stitching order follows path order. The program's exit code is not
		/// examined here, so this branch never adds to failures.
		/// </summary>
		void ExecuteArcsoftStitching( string intent, string panId, StringDictionary fileMapping) {

			XmlDocument doc = new XmlDocument() ;
			doc.LoadXml(intent) ;
			ArrayList photos = new ArrayList() ;

			string xpath = "/intents/file[intent/panorama/panid='" + panId + "']" ;

			foreach (XmlNode node in  doc.SelectNodes(xpath)) {
				string path = node.Attributes["path"].Value ;
				photos.Add(fileMapping[Path.GetFileName(path)]) ;
			}
			photos.Sort() ;

			bool useXml = true ;
			if (useXml) {
				CreateArcsoftStitchingXml(photos) ;
				ExecutePanoApp("\"" + panXmlFile + "\"") ;
			} else {
				string arguments = ArgumentString(photos) ;
				ExecutePanoApp(arguments) ;
			}
		}

		/// <summary>
		/// Reads the first layout element for panId, then looks up one file per column by its
		/// placement text. Width 3 looks for placements 0,0 then 1,0 then 2,0. If one is missing,
		/// SelectSingleNode returns null and the resulting exception reaches the catch in Execute,
		/// ending the run.
		/// </summary>
		void ExecuteHPStitching( string intent, string panId, StringDictionary fileMapping) {

			int position ;

			XmlDocument doc = new XmlDocument() ;
			doc.LoadXml(intent) ;
			ArrayList photos = new ArrayList() ;

			string xpath = "/intents/file/intent/panorama[panid='" + panId + "']/layout" ;
			XmlNode layout = doc.SelectSingleNode(xpath) ;
			string type		= layout.Attributes["type"].Value ;
			int width		= Convert.ToInt32(layout.Attributes["width"].Value) ;
			int height		= Convert.ToInt32(layout.Attributes["height"].Value) ;

			// Only single-row layouts are handled; taller ones count as failures, and the loop in
			// Execute moves on to the next sequence.
			if (height > 1) {
				ISystem system = new SystemClass();
				MessageBox.Show(system.GetLocalString(IDS_XML_PROBLEM), 
					system.GetLocalString(IDS_TITLE)) ;
				failures++ ;
				return ;
			}

			for (position = 0; position < width; position++) {
				string placement = Convert.ToString(position) + ",0" ;
				string xpath2 = "/intents/file[intent/panorama/panid='" + panId + "']" +
					"[intent/panorama/placement='" + placement + "']" ;
            XmlNode node = doc.SelectSingleNode(xpath2) ; 
				string path = node.Attributes["path"].Value ;
				photos.Add(fileMapping[Path.GetFileName(path)]) ;
			}
			string panDir = CreateHPStitchingXml(panId, photos, width) ;
			// A definition that could not be written has already counted its failure.
			if (panDir == "")
				return ;

			// The path is quoted so that spaces in it stay within one argument.
			int err = ExecutePanoApp("\"" + panXmlFile + "\"") ;
			// Exit codes 0 and 10 record the output file. Codes 5, 7 and 8 show a message and
			// count a failure. Code 2 and every other code count a failure without a message.
			if (err == 0)
				MpvWriter.RememberFile(panDir) ;
			else if (2 == err)
				failures++ ;
			else if (10 == err)
				MpvWriter.RememberFile(panDir) ;
			else if (5 == err || 7 == err || 8 == err) {
				ISystem system = new SystemClass();
				MessageBox.Show(system.GetLocalString(IDS_PANO_PSA_FAIL), 
					system.GetLocalString(IDS_TITLE)) ;
				failures++ ;
			} else
				failures++ ;
		}

		/// <summary>
		/// Leaves StitchType at NO_STITCH when neither key exists.
		/// </summary>
		void SetStitchingType()
		{
			RegistryKey hpKey = Registry.LocalMachine.OpenSubKey(HpBaseKey) ;
			if (null != hpKey) {
				StitchType = TStitchingType.STITCH_HP;
				return ;
			}
			RegistryKey pmKey = Registry.LocalMachine.OpenSubKey(PMKKey) ;
			if (null != pmKey) {
				StitchType = TStitchingType.STITCH_ARCSOFT;
				return ;
			}
			StitchType = TStitchingType.NO_STITCH ;
		}

		string ArgumentString(ArrayList  photos) {
			StringBuilder sb = new StringBuilder() ;
			foreach (string photo in photos.ToArray(typeof(String))) {
				sb.Append("\"" + photo + "\" ");
			}
			return sb.ToString() ;
		}

		/// <summary>
		/// LookupApplication runs first and may throw before anything starts. On Windows the program
		/// gets 120000 ms, two minutes, to reach an idle input state, or it is killed. Either way the
		/// call blocks until the process exits, then returns its exit code.
		/// </summary>
		int ExecutePanoApp(string arguments) {
			string panoApp				= LookupApplication() ;
			bool debugStitching			= false ;
			if (debugStitching) {
				MessageBox.Show("Debug: Launching '" + panoApp + " " + arguments + "'") ;
			}
			bool useDefaultApp			= false ;

			Process p ;

			if (useDefaultApp) {
				p = Process.Start(panXmlFile) ;
			}
			else {
				p = Process.Start(panoApp, arguments) ;
			}

			if (Environment.OSVersion.Platform == PlatformID.Win32NT && !p.WaitForInputIdle(120000)) {
				p.Kill() ;
			}
			p.WaitForExit() ;
			return p.ExitCode ;
		}

		/// <summary>
		/// Needs at least one photo, because the output name comes from the last photo after
		/// sorting: C:\pics\IMG_0003.jpg gives C:\pics\IMG_0003-P.jpg. That path goes to
		/// MpvWriter.RememberFile before the program runs.
		/// </summary>
		void CreateArcsoftStitchingXml(ArrayList  photos)
		{
			doc.LoadXml(xmlArcsoftBase) ;

			string exampleFileName = (string) photos[photos.Count - 1] ;
			string folder = Path.GetDirectoryName(exampleFileName) ;
			string panFileBase = Path.GetFileNameWithoutExtension(exampleFileName) ;
			string panFileName = panFileBase + "-P.jpg" ;

			XmlNode parameters = doc.SelectSingleNode("printlist/parameters" );

			NewNode(parameters, "registration", xmlRegistration) ;
			NewNode(parameters, "welcome",				xmlWelcome) ;
			NewNode(parameters, "selection",				xmlSelection) ;
			NewNode(parameters, "layout", string.Format(xmlLayout, photos.Count)) ;
			NewNode(parameters, "confirm",				xmlConfirm) ;
			NewNode(parameters, "save", string.Format(xmlSave, SecurityElement.Escape(folder), SecurityElement.Escape(panFileName))) ;

			MpvWriter.RememberFile(folder + "\\" + panFileName) ;

			XmlNode files = doc.SelectSingleNode("printlist/files") ;

			foreach (string  photo in photos.ToArray(typeof(String))) {
				NewNode(files, "file", SecurityElement.Escape(photo)) ;
			}

			XmlTextWriter writer = new XmlTextWriter(panXmlFile, null) ;
			doc.Save(writer) ;
			writer.Close() ;
		}

		/// <summary>
		/// Creates the output folder when missing and picks a free name: IMG_0003-P.jpg first, then
		/// IMG_0003-P1.jpg and so on. If -P.jpg and -P1.jpg exist, it uses -P2.jpg, and after 10
		/// numbered tries it keeps -P10.jpg. Returns the full output path. If building or writing
		/// the definition throws, it shows a message, counts a failure and returns an empty string.
		/// </summary>
		string CreateHPStitchingXml(string panId, ArrayList photos, int width)
		{
			doc.LoadXml(xmlHPBase) ;

			string exampleFileName = (string) photos[photos.Count - 1] ;
			string folder = Path.GetDirectoryName(exampleFileName) ;
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder) ;
			string panFileBase = Path.GetFileNameWithoutExtension(exampleFileName) ;
			string panFileName = panFileBase + "-P.jpg" ;
			int counter = 0 ;
			while (File.Exists(folder +"\\" + panFileName) && counter < 10) {
				counter++ ;
				panFileName = Path.GetFileNameWithoutExtension(exampleFileName) + "-P" + Convert.ToString(counter) + ".jpg" ;
			}
			string panFile ;

			XmlNode parameters	= doc.SelectSingleNode("PanoramaDefinition/parameters" );
			try {
				NewNode(parameters, "layout", string.Format(xmlHpLayout, width)) ;
				NewNode(parameters, "save", string.Format(xmlHpSave, SecurityElement.Escape(folder), SecurityElement.Escape(panFileName))) ;
				XmlNode files = doc.SelectSingleNode("PanoramaDefinition/files") ;
				NewNode(files, "inputfiletype", "JPG") ;

				foreach (string  photo in photos.ToArray(typeof(String))) {
					NewNode(files, "file", SecurityElement.Escape(photo)) ;
				}
				panFile = folder + "\\" + panFileName;
				XmlTextWriter writer = new XmlTextWriter(panXmlFile, null) ;
				doc.Save(writer) ;
				writer.Close() ;
			} catch {
				ISystem system = new SystemClass();
				MessageBox.Show(system.GetLocalString(IDS_PANO_RESTITCH), 
					system.GetLocalString(IDS_TITLE)) ;
				failures++ ;
				panFile = "" ;
			}
			return panFile ;
		}


		/// <summary>
		/// s is parsed as markup through InnerXml, so callers escape the text they place in it,
		/// photo paths included, or an XmlException is thrown.
		/// </summary>
		void NewNode(XmlNode parent, string element, string s)
		{
			XmlNode child = doc.CreateElement(element) ;
			child.InnerXml		= s ;
			parent.AppendChild(child) ;
		}

		/// <summary>
		/// Reopens the key for the current StitchType and checks, in order, that the key exists,
		/// the version value exists, the version meets the minimum, the executable name exists and
		/// the file exists. The last check throws with IDS_NO_STITCHING_SW and the others with
		/// IDS_PANO_REG_ERR. A version of 1.5 passes under HpBaseKey but fails under PMKKey.
		/// </summary>
		string LookupApplication() {
			string registryKeyString ;
			double minRegistryVersion ;
			if (StitchType == TStitchingType.STITCH_ARCSOFT) {
				registryKeyString = PMKKey;
				minRegistryVersion= 2 ;
			} else if (StitchType == TStitchingType.STITCH_HP) {
				registryKeyString = HpBaseKey ;
				minRegistryVersion= 1 ;
			} else {
				ISystem system = new SystemClass();
				throw new Exception(system.GetLocalString(IDS_NO_STITCHING_SW));
			}
			RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKeyString) ;
			if (key == null) {
				ISystem system = new SystemClass();
				throw new Exception(system.GetLocalString(IDS_PANO_REG_ERR));
			}

			string registryVersion = (string) key.GetValue(versionKey) ;
			if (registryVersion == null) {
				ISystem system = new SystemClass();
				throw new Exception(system.GetLocalString(IDS_PANO_REG_ERR));
			}
			// A new NumberFormatInfo is culture-invariant, so a period is read as the decimal
			// point whatever the user's regional settings.
			NumberFormatInfo fi = new NumberFormatInfo();
			fi.CurrencyDecimalSeparator = "." ;
			double regVersion = Double.Parse(registryVersion,fi) ;
			if (regVersion < minRegistryVersion) {
				ISystem system = new SystemClass();
				throw new Exception(system.GetLocalString(IDS_PANO_REG_ERR));
			}
			
			string panoApp = (string) key.GetValue(appPathKey) ;
			if (StitchType == TStitchingType.STITCH_HP && panoApp != null) {
				string appFolder = (string) key.GetValue("AppFolder") ;
				panoApp = appFolder + "\\" + panoApp ;
			}
			if (panoApp == null) {
				ISystem system = new SystemClass();
				throw new Exception(system.GetLocalString(IDS_PANO_REG_ERR));
			}
			if (!System.IO.File.Exists(panoApp)) {
				ISystem system = new SystemClass();
				throw new Exception(system.GetLocalString(IDS_NO_STITCHING_SW));
			}

			return panoApp ;
		}

		/// <summary>
		/// Stitches each subfolder of dirName as one single-row panorama of its *.JPG files sorted
		/// by path, using the folder's index as panId. Folders without such files are skipped with
		/// a message, and deeper folder levels only trigger a warning. Nonzero exit codes are shown
		/// but do not stop the loop, while an exception from launching ends it.
		/// </summary>
		public void TestHPStitching(string dirName) {
			SetStitchingType() ;
			ArrayList photos = new ArrayList() ;
			string[] dirs = Directory.GetDirectories(dirName) ;
			int count = dirs.GetLength(0) ;
			if (0 == count) {
				MessageBox.Show("No panoramas in " + dirName) ;
				return ;
			}
			for (int i = 0 ; i < count ; ++i) {
				string[] files = Directory.GetFiles(dirs[i],"*.JPG") ;
				if (0 == files.GetLength(0)) {
					MessageBox.Show("No pano images in " + dirs[i]) ;
					continue ;
				}
				string[] dirs2 = Directory.GetDirectories(dirs[i]) ;
				if (dirs2.GetLength(0) > 0) {
					MessageBox.Show("Too many directory levels in " + dirs[i]) ;
				}
				int pos ;
				int width = files.GetLength(0) ;
				string panId = Convert.ToString(i) ;
				photos.Clear() ;
				for (pos = 0; pos < files.GetLength(0); pos++) {
					photos.Add(files[pos]) ;
				}
				photos.Sort() ;

				string panDir = CreateHPStitchingXml(panId, photos, width) ;
				if (panDir == "")
					continue ;
				try {
					int err = ExecutePanoApp("\"" + panXmlFile + "\"") ;
					if (0 != err) {
						MessageBox.Show("Panorama Stitch returned code " + Convert.ToString(err) + " on panorama #" + panId) ;
					}
				} catch (Exception e) {
					MessageBox.Show("Error trying to stitch panorama into" + panDir + ": " + e.Message) ;
					break ;
				}
			}
		}
	}
}
