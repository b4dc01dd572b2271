/*
 * Declares a single method that takes the path of a details file.
 */
namespace VeltaTro
{
	public interface IGalleryLauncher
	{
		void LaunchGallery(string detailsFile) ;
	}
}
