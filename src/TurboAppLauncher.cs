/*
 * Prepares and starts helper launchers kept in a turboapps folder under the current directory.
 * Each AddIntent call writes label.trb, a copy of the given XML with an OpenFileList blade placed
 * first, and appends the media file to label.txt. Execute then opens every .trb file through the
 * shell.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Diagnostics;

namespace VeltaTro
{
	/// <summary>
	/// The Turbo App Launcher runs the applications in the order their
	/// intents were added.
	///  The algorithm is as follows:
	///     purge the turboapps directory at the constructor time
	///     for each element that is to be run call AddIntent with its label,
	///     the turbo app xml and the media file.  This writes the label's
	///     .trb file, which opens the label's file list, and appends the
	///     media file to that list (label.txt).
	///     Execute starts every .trb file in the turboapps directory.
	/// </summary>
	public class TurboAppLauncher
	{
		public TurboAppLauncher()
		{
			Directory.CreateDirectory("turboapps") ;
			Array fileList = Directory.GetFiles("turboapps") ;
			foreach (string file in fileList) {
				File.Delete(file) ;
			}
		}

		public void AddIntent(String label, String turboAppXml, String file) {

			// Calling twice with the same label keeps the newer XML in label.trb and grows
			// label.txt to two lines.
			WriteTurboAppFile(label, turboAppXml) ;
			AppendToFileList(label, file) ;

		}

		public void Execute() {
			Array fileList = Directory.GetFiles("turboapps", "*.trb") ;
			foreach (string file in fileList) {
				ExecuteTurboApp(file) ;
			}

		}

		void ExecuteTurboApp(String turboAppName) {
			// Starting a .trb file depends on the shell's file association for that extension.
			Process.Start(TempFileName(Path.GetFileName(turboAppName))) ;
		}

		void WriteTurboAppFile(String label, String turboAppXml) {
			Directory.CreateDirectory(TempFileName("")) ;
			String blade = TempFileName(label + ".trb") ;

			string chooseBlade = "<blade>" +
				"<OpenFileList>" +
				"<fileName>" + FileListName(label) + "</fileName>" +
				"</OpenFileList>" +
				"</blade>" ;

			XmlDocument doc = new XmlDocument() ;
			doc.LoadXml(turboAppXml) ;
			XmlNode blades = doc.DocumentElement.SelectSingleNode("blades") ;

			// The root element must have a blades child, otherwise blades is null and this line
			// throws.
			blades.InnerXml = chooseBlade + blades.InnerXml ;
			doc.Save(blade) ;

		}

		void AppendToFileList(String label, String file) {
			ArrayList files = ReadFileList(label) ;
			files.Add(file) ;
			WriteFileList(label, files) ;
		}

		ArrayList ReadFileList(String label) {
			ArrayList files = new ArrayList() ;
			if (!File.Exists(FileListName(label))) {
				return files ;
			}
			StreamReader sr = new StreamReader(FileListName(label)) ;
			while (sr.Peek() != -1) {
				files.Add(sr.ReadLine()) ;
			}
			sr.Close() ;
			return files ;
		}

		void WriteFileList(String label, ArrayList files)  {
			StreamWriter sw = new StreamWriter(FileListName(label)) ;
			foreach (string file in files) {
				sw.WriteLine(file) ;
			}
			sw.Close() ;
		}

		string FileListName(string label) {
			return TempFileName(label + ".txt") ;
		}

		string TempFileName(String file) {
			return Directory.GetCurrentDirectory() + "\\turboapps\\" + file ;
		}

	}
}
