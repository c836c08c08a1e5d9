/*
 * Event data naming a file alongside the size kept by its SizeEventArgs base.
 */
namespace EvraRel.FileManager
{
	public class FileEventArgs : QuanoTia.SizeEventArgs
	{
		public string Filename { get; private set; }

		public FileEventArgs(string filename, int size)
			: base(size)
		{
			Filename = filename;
		}
	}
}
