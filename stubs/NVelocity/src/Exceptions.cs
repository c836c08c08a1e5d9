// Stand-in for the NVelocity template engine: the exceptions its callers catch.
namespace NVelocity.Exception
{
	/// <summary>
	/// The template named is not in the resource path.
	/// </summary>
	public class ResourceNotFoundException : System.Exception
	{
		public ResourceNotFoundException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The template text breaks the template syntax; the message names template, line and column.
	/// </summary>
	public class ParseErrorException : System.Exception
	{
		public ParseErrorException(string message) : base(message)
		{
		}
	}
}
