/*
 * Contract for objects that persist their state to XML under a named section.
 */
using System.Xml;

namespace SysaTix
{
	public interface IHavePersistantData
	{
		string GetSectionName();
		void Serialize( System.Xml.XmlWriter writer );
		void Serialize( System.Xml.XmlReader reader );
	}
}
