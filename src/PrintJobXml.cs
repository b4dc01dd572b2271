using System.Xml.Serialization;
using Microsoft.Win32;
using HPQUTILLib;

namespace VeltaTro
{
}
