/*
 * Exposes the fields of a FileInfo as twelve string properties in two categories for a property
 * grid. The constructor registers each property under a localized name. OnGetValue and OnSetValue
 * match the incoming property name against the same resource strings to read from or write to the
 * FileInfo. Writes go through the FileInfo's DoSet...Command methods rather than setting fields
 * directly, and numbers and dates are converted to and from text on the way.
 */
using System;
using System.ComponentModel;
using ControlsBase;
using Eds.ObjDir;

namespace SysaTix.ObjDir
{
	/// <summary>
	/// Property bag for the file info
	/// </summary>
	public class FileInfoPropertyBag : CanPropertyBag
	{
		private Eds.ObjDir.FileInfo	fileInfo;

		public FileInfoPropertyBag( Eds.ObjDir.FileInfo fileInfo ) :
			base()
		{
			this.fileInfo = fileInfo;

			// Each spec is keyed by its localized display name, so a new property needs the same
			// resource key here, in OnGetValue and in OnSetValue.
			this.Properties.Add( new PropertySpec( RM.GetString("properties.name"),
				typeof( string ),
				RM.GetString("properties.misc"),
				RM.GetString("properties.desc.fileName") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.description"),
				typeof( string ),
				RM.GetString("properties.misc"),
				RM.GetString("properties.desc.description") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.comment"),
				typeof( string ),
				RM.GetString("properties.misc"),
				RM.GetString("properties.desc.itemComment") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.version"),
				typeof( string ),
				RM.GetString("properties.misc"),
				RM.GetString("properties.version") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.revision"),
				typeof( string ),
				RM.GetString("properties.misc"),
				RM.GetString("properties.revision") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.edsVersion"),
				typeof( string ), 
				RM.GetString("properties.misc"),
				RM.GetString("properties.desc.edsVersion") ) );

			// Creation and modification times are each split into separate date and time
			// properties over a single DateTime, and OnSetValue rejoins them.
			this.Properties.Add( new PropertySpec( RM.GetString("properties.creationDate"),
				typeof( string ),
				RM.GetString("properties.creationModification"),
				RM.GetString("properties.desc.creationDate") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.creationTime"),
				typeof( string ),
				RM.GetString("properties.creationModification"),
				RM.GetString("properties.desc.creationTime") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.createdBy"),
				typeof( string ),
				RM.GetString("properties.creationModification"),
				RM.GetString("properties.desc.createdBy") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.modificationDate"),
				typeof( string ),
				RM.GetString("properties.creationModification"),
				RM.GetString("properties.desc.modificationDate") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.modificationTime"),
				typeof( string ),
				RM.GetString("properties.creationModification"),
				RM.GetString("properties.desc.modificationTime") ) );

			this.Properties.Add( new PropertySpec( RM.GetString("properties.modifiedBy"),
				typeof( string ),
				RM.GetString("properties.creationModification"),
				RM.GetString("properties.desc.modifiedBy") ) );

			// This runs after all twelve specs exist, so every one of them is covered.
			SetCurrentValuesAsDefault();
		}

		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			string	name = e.Property.Name;

			// Names are compared one by one down the chain, and a name that matches nothing leaves
			// e.Value as it came in before the base call.
			if (name == RM.GetString("properties.name"))
			{
				e.Value = fileInfo.FileName;
			}
			else if (name == RM.GetString("properties.description"))
			{
				e.Value = fileInfo.Description;
			}
			else if (name == RM.GetString("properties.comment"))
			{
				e.Value = fileInfo.Comment;
			}
			else if (name == RM.GetString("properties.version"))
			{
				// Version and revision are shown as decimal text, and OnSetValue turns the edited
				// text back into a ushort.
				e.Value = fileInfo.FileVersion.ToString();
			}
			else if (name == RM.GetString("properties.revision"))
			{
				e.Value = fileInfo.FileRevision.ToString();
			}
			else if (name == RM.GetString("properties.edsVersion"))
			{
				e.Value = fileInfo.EDSVersion;
			}
			else if (name == RM.GetString("properties.creationDate"))
			{
				e.Value = fileInfo.CreationTime.ToShortDateString();
			}
			else if (name == RM.GetString("properties.creationTime"))
			{
				e.Value = fileInfo.CreationTime.ToShortTimeString();
			}
			else if (name == RM.GetString("properties.createdBy"))
			{
				e.Value = fileInfo.CreatedBy;
			}
			else if (name == RM.GetString("properties.modificationDate"))
			{
				e.Value = fileInfo.ModificationTime.ToShortDateString();
			}
			else if (name == RM.GetString("properties.modificationTime"))
			{
				e.Value = fileInfo.ModificationTime.ToShortTimeString();
			}
			else if (name == RM.GetString("properties.modifiedBy"))
			{
				e.Value = fileInfo.ModifiedBy;
			}
			else	//leere Pflichtangabe
			{ }

			base.OnGetValue( e );
		}

		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			string	name = e.Property.Name;

			if (name == RM.GetString("properties.name"))
			{
				// Edited values arrive as strings because every spec is typed string, and each
				// cast relies on that.
				fileInfo.DoSetFileNameCommand( (string)e.Value );
			}
			else if (name == RM.GetString("properties.description"))
			{
				fileInfo.DoSetDescriptionCommand( (string)e.Value );
			}
			else if (name == RM.GetString("properties.comment"))
			{
				fileInfo.DoSetCommentCommand( (string)e.Value );
			}
			else if (name == RM.GetString("properties.version"))
			{
				// Convert.ToUInt16 accepts 0 to 65535: "300" gives 300, while "70000" throws
				// OverflowException and "abc" throws FormatException before the command runs.
				fileInfo.DoSetFileVersionCommand( (ushort)Convert.ToUInt16( (string)e.Value ) );
			}
			else if (name == RM.GetString("properties.revision"))
			{
				fileInfo.DoSetFileRevisionCommand( (ushort)Convert.ToUInt16( (string)e.Value ) );
			}
			else if (name == RM.GetString("properties.edsVersion"))
			{
				fileInfo.DoSetEDSVersionCommand( (string)e.Value );
			}
			else if (name == RM.GetString("properties.creationDate"))
			{
				// Only the date part is edited here: the new date text is joined with a space to
				// the current short time text and the whole is parsed, so the time stays as
				// ToShortTimeString renders it.
				fileInfo.DoSetCreationTimeCommand(
					DateTime.Parse( (string)e.Value + " " + fileInfo.CreationTime.ToShortTimeString() ) );
			}
			else if (name == RM.GetString("properties.creationTime"))
			{
				// This mirrors the date case: the current short date text plus the new time text,
				// as in "<date> 14:30", is parsed into one DateTime.
				fileInfo.DoSetCreationTimeCommand(
					DateTime.Parse( fileInfo.CreationTime.ToShortDateString() + " " + (string)e.Value ) );
			}
			else if (name == RM.GetString("properties.createdBy"))
			{
				fileInfo.DoSetCreatedByCommand( (string)e.Value );
			}
			else if (name == RM.GetString("properties.modificationDate"))
			{
				// This is the same date and time rejoin as for the creation time, applied to
				// ModificationTime.
				fileInfo.DoSetModificationTimeCommand( 
					DateTime.Parse( (string)e.Value + " " + fileInfo.ModificationTime.ToShortTimeString() ) );
			}
			else if (name == RM.GetString("properties.modificationTime"))
			{
				fileInfo.DoSetModificationTimeCommand( 
					DateTime.Parse( fileInfo.ModificationTime.ToShortDateString() + " " + (string)e.Value ) );
			}
			else if (name == RM.GetString("properties.modifiedBy"))
			{
				fileInfo.DoSetModifiedByCommand( (string)e.Value );
			}

			base.OnSetValue( e );
		}

		public override void SetColumnValue( int column, string text )
		{
		}

	}
}
