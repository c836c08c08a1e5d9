/*
 * Marks an object that exposes its editable properties as a CanPropertyBag.
 */
namespace ControlsBase
{
	public interface IHaveProperties
	{
		CanPropertyBag Property{get;}
	}
}
