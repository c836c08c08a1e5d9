/*
 * Supplies a named menu and handles selection of its items.
 */
using System.Collections.ObjectModel;

namespace CanComm
{
	public interface IProvideMenu {
    string GetMenuName();
    ReadOnlyCollection<MenuItem> GetMenuCommands();
    bool MenuItemSelected(MenuItem item);
  }
}
