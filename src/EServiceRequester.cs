/*
 * Turns intent XML into an execution list for the service program and runs it. Execute maps each
 * intent's file to its PC path and groups files under one Intent per IntentId in an ExecIntentList
 * document. It saves that document to a temp file and runs the service program with the file and
 * the cue ID, waiting for it to exit. Intents in the TurboApps category are collected into a
 * TurboAppLauncher instead and executed afterwards.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace VeltaTro
{
  /// <summary>
  /// Implements IIntentRequester interface.
  /// It configures and executes Intents on the Service Module.
  /// </summary>
  public class EServiceRequester : IIntentRequester
  {
    private String mapFileName;
    private XmlDocument input = null;
    private XmlDocument output = null;
    /// <summary>
    /// Computed when the object is created, so construction already queries the temp folder.
    /// </summary>
    private string outputFileName = AppLauncher.TempFile("execute.xml");
    private TurboAppLauncher turboApp = null;

    private int count = -1;

    public EServiceRequester()
    {
    }

    public int Count(string intent)
    {
      if (input == null)
      {
        input = new XmlDocument();
      }

      input.LoadXml(intent);

      // Leaves out intents that contain a panorama element, the same filter that Execute applies.
      count = input.SelectNodes("/intents/file/intent[not(panorama)]").Count;

      return count;
    }

    public void Configure(string device)
    {
      AppLauncher.LaunchApplication("hpqiscfg", "", device);
    }

    public int SExecute(string intent, string mapFile, string cueId)
    {
      Execute(intent, mapFile, cueId);
      // Always returns 0; failures surface as exceptions thrown by Execute.
      return 0;
    }

    public void Execute(string intent, string mapFile, string cueId)
    {
		bool atLeastOne = false;

      // With empty intent text no document is built, and the service program is still run with
      // only the cue ID.
      if (intent != "")
      {
        mapFileName = mapFile;

        if (input == null)
        {
          input = new XmlDocument();
        }
        output = new XmlDocument();
        output.LoadXml("<ExecIntentList/>");

        StringDictionary map = ImageMapFile.ImageMap(mapFileName);

        input.LoadXml(intent);

        foreach (XmlNode node in input.SelectNodes("/intents/file/intent[not(panorama)]"))
        {
			atLeastOne = true;
			string filePath = node.SelectSingleNode("../@path").InnerXml;
			string file = System.IO.Path.GetFileName(filePath);

			// map[file] is null when the file name has no entry in the mapping.
			InsertIntentFile(map[file], node);
        }
      }

	  string exec = "";

      // The list is saved and passed with -exec only when at least one intent was seen.
      if (atLeastOne)
      {
        output.Save(outputFileName);
	      exec = "-exec  \"" + outputFileName + "\" ";
      }

		string args = exec + "-CtxID " + cueId;
        AppLauncher.RunApplication("hpqisiex", "", args);

        // execute any turbo apps that were launched
        if (turboApp != null)
		{
		  turboApp.Execute();
		}
    }

    private void InsertIntentFile(string file, XmlNode intent)
    {
      String id = intent.SelectSingleNode("@id").InnerXml;
      String label = intent.SelectSingleNode("@label").InnerXml;
	  String category = intent.SelectSingleNode("@category").InnerXml;
      String type = intent.SelectSingleNode("service/@type").InnerXml;

	  // TurboApps intents get no entry in the output document.
	  if (category == "TurboApps")
	  {
		if (turboApp == null)
		{
		  turboApp = new TurboAppLauncher();
		}
		turboApp.AddIntent(label, intent.InnerXml, file);
		return;
	  }

      XmlNode fileList = InsertIntent(id, label, type).SelectSingleNode("FileList");

      XmlNode fileProp = AppendElement(fileList, "FileProperties");
      AppendElement(fileProp, "ViewName");
      AppendElementText(fileProp, "FileName", file);
    }

    private XmlNode InsertIntent(String intentId, String label, String type)
    {
      String xpath = "ExecIntentList/Intent[IntentId='" + intentId + "']";

      // Reuses an existing Intent with the same IntentId, so two files for intent 7 end up as two
      // FileProperties under one FileList.
      XmlNode intent = output.SelectSingleNode(xpath);
      if (intent != null)
      {
        return intent;
      }

      intent = AppendElement(output.DocumentElement, "Intent");
      AppendElementText(intent, "IntentId", intentId);
      AppendElementText(intent, "Label", label);
      AppendElementText(intent, "Type", type);
      AppendElement(intent, "FileList");

      return intent;
    }

    private void AppendElementText(XmlNode n, String element, String text)
    {
      AppendText(AppendElement(n, element), text);
    }

    private XmlNode AppendElement(XmlNode n, String element)
    {
      // Nodes are always created by the output document, because they are appended into it.
      return n.AppendChild(output.CreateElement(element));
    }

    private void AppendText(XmlNode n, String text)
    {
      n.AppendChild(output.CreateTextNode(text));
    }
  }
}
