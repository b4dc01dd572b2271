/*
 * Contract shared by PanoramaRequester and PrintRequester, whose SExecute calls Execute and
 * returns a number.
 */
namespace VeltaTro
{
	public interface IIntentRequester
	{
		// Count how many files this applies to.
		int Count(string intent) ;

		void Execute(string intent, string mapInfo, string device) ;

		void Configure(string device) ;
		int SExecute(string intent, string mapInfo, string device) ;
	}
}
