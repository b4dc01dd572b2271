/*
 * Declares a date checker's members: date-info text, photo and suspicious counts, date strings, a
 * write-only FileMapping, and methods for XML output, date adjustment and device-time checking.
 */
namespace VeltaTro
{
	public interface IDateChecker
	{
		// Properties
		string DateInfo		{get; set;}
		bool HasSuspiciousDates {get;}
		int NumSuspicious	{get;} 
		int NumPhotos		{get;} 

		string CameraDate	{get;}
		string SystemDate	{get;}
		string FirstDate	{get;}
		string LastDate		{get;}
		string NewFirstDate	{get; set;}
		string NewLastDate	{get;}

		string FileMapping	{set;}

		// Methods
		string GetDateInfoXml() ;
		void AdjustPhotoDates() ;
		bool BadDeviceDate(string deviceTime) ;
	}
}
