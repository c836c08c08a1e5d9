/*
 * Host of open documents: find by file name, activate, close, open files.
 */
namespace ControlsBase
{
	public interface IDocumentContainer
	{
		IDocument GetDocument(string fileName);
        IDocument Active{get;}
        void Activate(IDocument document);
        bool Close(IDocument document);
        void OpenFile(string fileName);
	}
}
