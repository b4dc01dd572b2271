/*
 * Stand-in for the HPQUTILLib COM type library of the host imaging suite, which is not in the
 * repository: only the members that VeltaTro calls. The suite's message texts live in its resource
 * library, which we don't have, so GetLocalString only names the id.
 */
using System.IO;

namespace HPQUTILLib
{
  public interface ISystem
  {
    string GetTempDir();
    string GetLocalString(int id);
  }

  public class SystemClass : ISystem
  {
    public string GetTempDir()
    {
      string dir = Path.Combine(Path.GetTempPath(), "VeltaTro");
      Directory.CreateDirectory(dir);
      return dir;
    }

    public string GetLocalString(int id)
    {
      return "[" + id + "]";
    }
  }
}
