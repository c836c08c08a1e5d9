/*
 * Contract shared by CAN tree nodes: a name, an owning folder, removal, casts to each node kind,
 * XML writing and reading, and a post-load hook.
 */
using System;
using CanOpenProtocol;
using Command;
using System.Xml;

namespace SysaTix.CANOpenTree
{
	public interface ICANBase : ICloneable
	{
		string Name { get; set; }
		CANFolder Owner { get; set; }

		void Remove();
		CANCommand castCANCommand();
		CANFolder castCANFolder();
		Symbol castSymbol();
		void Serialize( XmlWriter writer );
		void Serialize( XmlReader reader );
		void PostSerialize( ICommandProcessor cp, IUseCanInterface useCanInterface );
	}
}
