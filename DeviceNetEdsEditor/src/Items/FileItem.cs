/*
 * Exposes a FileSection of a DeviceNet EDS in the property grid, either as its values or as a
 * comment for each field, and sends every edit through the command processor. FileItem hands out a
 * fresh Properties bag on each access. That bag rebuilds its rows on Refresh according to the
 * editor's ShowComments flag, and hands off to a CommentProperties helper when comments are shown.
 * Reads go straight to the FileSection. Writes become SetPropertyCmd or SetCommentCmd objects
 * passed to ICommandProcessor.Do, which match the row's localized name to a field. Both commands
 * report themselves as not reversible.
 */
using System;
using System.ComponentModel;
using ControlsBase;
using static DeviceNetEdsEditor.EdsTree;
using Command;
using Eds.DeviceNet;
using BraveNex;

namespace DeviceNetEdsEditor.Items
{
	class FileItem : Item, IHaveProperties
	{
	#region components
		/// <summary>
		/// Shared command processor; edits from both the value view and the comment view go through
		/// its Do, so they are applied as commands.
		/// </summary>
		ICommandProcessor cp;
		Eds.DeviceNet.FileSection fileSection;
		#endregion
		public FileItem(ICommandProcessor cp, string name, Eds.DeviceNet.FileSection fs)
			: base(name)
		{
			this.cp = cp;
			this.fileSection = fs;
		}

		#region accessors
		/// <summary>
		/// Builds a new bag on every read, so each access picks up the editor's current comment
		/// mode through the constructor's call to Refresh.
		/// </summary>
		public CanPropertyBag Property
		{
			get { return new Properties(this); }
		}
		#endregion

		/// <summary>
		/// The property name is the localized row label, which SetPropertyCmd.Do compares against
		/// the same resource strings.
		/// </summary>
		public void DoSetProperty(string property, object value)
		{
			cp.Do(new SetPropertyCmd(fileSection, property, value));
		}

		/// <summary>
		/// Same routing as DoSetProperty, but the command writes the comment attached to the named
		/// field rather than its value.
		/// </summary>
		public void DoSetComment(string property, string comment)
		{
			cp.Do(new SetCommentCmd(fileSection, property, comment));
		}
		
		/// <summary>
		/// Comment-mode view: the same rows as the value view minus the trailing Comment row, each
		/// showing the stored comment text of that field.
		/// </summary>
		public class CommentProperties
		{
			FileItem fileItem;
			FileSection fileSection;

			public CommentProperties(FileItem fileItem)
			{
				this.fileItem = fileItem;
				fileSection = fileItem.fileSection;
			}

			/// <summary>
			/// Reuses the value view's row list so both views keep the same order; removing the
			/// last entry drops the Comment row, which AddParameters appends last.
			/// </summary>
			public void AddParameters(PropertyBag.PropertySpecCollection Properties)
			{
				FileItem.Properties.AddParameters(Properties);
				Properties.RemoveAt(Properties.Count - 1);
				// Every row becomes a plain string field with no custom editor or converter, since
				// a comment is free text whatever the field's own editor is.
				foreach (PropertySpec spec in Properties)
				{
					spec.TypeName = typeof(string).FullName;
					spec.EditorTypeName = null;
					spec.ConverterTypeName = null;
				}
			}

			/// <summary>
			/// Names that match no field leave e.Value untouched.
			/// </summary>
			public void OnGetValue(PropertySpecEventArgs e)
			{
				string p = e.Property.Name;
				if (p == RM.GetString("properties.descText"))
					e.Value = fileSection.DescTextComment;
				else if (p == RM.GetString("properties.createDate"))
					e.Value = fileSection.CreateDateComment;
				else if (p == RM.GetString("properties.createTime"))
					e.Value = fileSection.CreateTimeComment;
				else if (p == RM.GetString("properties.lastModDate"))
					e.Value = fileSection.LastModDateComment;
				else if (p == RM.GetString("properties.lastModTime"))
					e.Value = fileSection.LastModTimeComment;
				else if (p == RM.GetString("properties.revision"))
					e.Value = fileSection.RevisionComment;
				else if (p == RM.GetString("properties.homeUrl"))
					e.Value = fileSection.HomeUrlComment;
			}

			public void OnSetValue(PropertySpecEventArgs e)
			{
				// The cast to string holds because AddParameters typed every comment row as
				// string.
				fileItem.DoSetComment(e.Property.Name, (string)e.Value);
			}
		}
		
		class Properties : CanPropertyBag
		{
			FileItem fileItem;
			FileSection fileSection;
			// if not null, display comments instead
			CommentProperties commentProperties;

			/// <summary>
			/// Row order matters: Refresh marks indices 3 and 4 (last-modified date and time)
			/// read-only, and CommentProperties removes the last row, so new rows must go before
			/// the Comment row and must not shift those indices.
			/// </summary>
			public static void AddParameters(PropertyBag.PropertySpecCollection Properties)
			{
				Properties.Add(new PropertySpec(RM.GetString("properties.descText"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.descText")));
				Properties.Add(new PropertySpec(RM.GetString("properties.createDate"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.createDate")));
				Properties.Add(new PropertySpec(RM.GetString("properties.createTime"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.createTime")));
				Properties.Add(new PropertySpec(RM.GetString("properties.lastModDate"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.lastModDate")));
				Properties.Add(new PropertySpec(RM.GetString("properties.lastModTime"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.lastModTime")));
				Properties.Add(new PropertySpec(RM.GetString("properties.revision"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.revision2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.homeUrl"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.homeUrl")));
				// Only the Comment row gets CommentEditor and its single-line converter, so
				// multi-line text is edited in its own editor.
				Properties.Add(new PropertySpec(RM.GetString("properties.comment"), typeof(string), RM.GetString("properties.misc"),
					RM.GetString("properties.desc.comment2"), null, typeof(CommentEditor), typeof(CommentEditor.SingleLineStringConverter)));
			}

			public Properties(FileItem fileItem)
			{
				this.fileItem = fileItem;
				fileSection = fileItem.fileSection;
				ShowToolbar = ShowPropertyToolbar.ShowCommentButton;
				// Reads the editor through the CommonWindows singleton, so that window must exist
				// before a FileItem's Property is read.
				Refresh(CommonWindows.Instance.PropertyEditor);
			}

			public override void Refresh(IPropertyEditor propertyEditor)
			{
				base.Refresh(propertyEditor);
				// Clears first so switching modes never leaves rows of both views in the bag.
				Properties.Clear();
				if (propertyEditor.ShowComments)
				{
					commentProperties = new CommentProperties(fileItem);
					commentProperties.AddParameters(this.Properties);
				}
				else
				{
					commentProperties = null;
					AddParameters(this.Properties);
					// The last-modified fields are shown but not editable here, and SetPropertyCmd
					// has no branch for them either.
					this.Properties[3].ReadOnly = true;
					this.Properties[4].ReadOnly = true;
				}
			}

			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				if (commentProperties != null)
					commentProperties.OnGetValue(e);
				else
				{
					// Comment is stored with \n breaks and shown with \r\n, e.g. "a\nb" is shown
					// as "a\r\nb"; SetPropertyCmd converts it back.
					string p = e.Property.Name;
					if (p == RM.GetString("properties.descText"))
						e.Value = fileSection.DescText;
					else if (p == RM.GetString("properties.createDate"))
						e.Value = fileSection.CreateDate;
					else if (p == RM.GetString("properties.createTime"))
						e.Value = fileSection.CreateTime;
					else if (p == RM.GetString("properties.lastModDate"))
						e.Value = fileSection.LastModDate;
					else if (p == RM.GetString("properties.lastModTime"))
						e.Value = fileSection.LastModTime;
					else if (p == RM.GetString("properties.revision"))
						e.Value = fileSection.Revision;
					else if (p == RM.GetString("properties.homeUrl"))
						e.Value = fileSection.HomeUrl;
					else if (p == RM.GetString("properties.comment"))
						e.Value = fileSection.Comment.Replace("\n", "\r\n");
					else
						base.OnGetValue(e);
				}
			}

			protected override void OnSetValue(PropertySpecEventArgs e)
			{
				// In comment mode the edit becomes a SetCommentCmd, otherwise a SetPropertyCmd.
				if (commentProperties != null)
					commentProperties.OnSetValue(e);
				else
					fileItem.DoSetProperty(e.Property.Name, e.Value);
			}
		}

		/// <summary>
		/// Applies one value edit to the FileSection; it keeps no old value, so it reports itself
		/// not reversible and Undo does nothing.
		/// </summary>
		class SetPropertyCmd : ICommand
		{
			FileSection fileSection;
			string property;
			object value;

			public SetPropertyCmd(FileSection fileSection, string property, object value)
			{
				this.fileSection = fileSection;
				this.property = property;
				this.value = value;
			}

			public bool Reversible
			{
				get { return false; }
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				// The display name is the localized template filled with the property label and
				// the new value.
				get { return string.Format(RM.GetString("command.setPropertyTo"), property, value); }
			}

			public bool Do()
			{
				// Dispatches on the localized label; lastModDate and lastModTime have no branch
				// and, like any unknown name, return false with nothing changed. A null Comment
				// value is stored as null instead of being converted.
				string p = property;
				if (p == RM.GetString("properties.descText"))
					fileSection.DescText = (string)value;
				else if (p == RM.GetString("properties.createDate"))
					fileSection.CreateDate = (string)value;
				else if (p == RM.GetString("properties.createTime"))
					fileSection.CreateTime = (string)value;
				else if (p == RM.GetString("properties.revision"))
					fileSection.Revision = (string)value;
				else if (p == RM.GetString("properties.homeUrl"))
					fileSection.HomeUrl = (string)value;
				else if (p == RM.GetString("properties.comment"))
					fileSection.Comment = value == null ? null : ((string)value).Replace("\r\n", "\n");
				else
					return false;
				return true;
			}
		}
		
		/// <summary>
		/// Like SetPropertyCmd but writes the comment of each field; every field except the Comment
		/// row has a branch, matching the rows CommentProperties shows.
		/// </summary>
		class SetCommentCmd : ICommand
		{
			FileSection fileSection;
			string property;
			string comment;

			public SetCommentCmd(FileSection fileSection, string property, string comment)
			{
				this.fileSection = fileSection;
				this.property = property;
				this.comment = comment;
			}

			public bool Reversible
			{
				get { return false; }
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get { return string.Format(RM.GetString("command.setCommentOfPropertyTo"), property, comment); }
			}

			public bool Do()
			{
				string p = property;
				if (p == RM.GetString("properties.descText"))
					fileSection.DescTextComment = comment;
				else if (p == RM.GetString("properties.createDate"))
					fileSection.CreateDateComment = comment;
				else if (p == RM.GetString("properties.createTime"))
					fileSection.CreateTimeComment = comment;
				else if (p == RM.GetString("properties.lastModDate"))
					fileSection.LastModDateComment = comment;
				else if (p == RM.GetString("properties.lastModTime"))
					fileSection.LastModTimeComment = comment;
				else if (p == RM.GetString("properties.revision"))
					fileSection.RevisionComment = comment;
				else if (p == RM.GetString("properties.homeUrl"))
					fileSection.HomeUrlComment = comment;
				else
					return false;
				return true;
			}
		}
	}
}
