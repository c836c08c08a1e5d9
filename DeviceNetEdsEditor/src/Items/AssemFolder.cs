/*
 * Represents the assemblies folder in the EDS tree and exposes the assembly section's revision and
 * comment for editing in a property grid. Reads go straight to the document held in eds. Writes go
 * through the command processor, which runs a SetPropertyCmd that changes the section. Property
 * names are matched against localized resource strings, so the spec names registered in Properties
 * and the comparisons in OnGetValue and Do must use the same resource keys.
 */
using System;
using System.Windows.Forms;

using Command;

using ControlsBase;

namespace DeviceNetEdsEditor.Items
{
	class AssemFolder : EdsTree.Item, IHaveProperties
	{
		private Command.ICommandProcessor cp;
        private Eds.DeviceNet.DnEds eds;

		public AssemFolder( Command.ICommandProcessor cp, Eds.DeviceNet.DnEds eds)
			: base(AssemFolderName)
		{
			this.cp = cp;
            this.eds = eds;
			ImageIndex = 0;
		}

		#region TreeListViewItem functions
		/// <summary>
		/// Always shows the expand marker, whether or not the folder holds any children.
		/// </summary>
		public override bool DrawPlus
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Image 1 is shown while expanded and image 0 while collapsed; OnAfterCollapse switches
		/// back.
		/// </summary>
		public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
		{
			ImageIndex = 1;
			base.OnBeforeExpand(e);
		}

		public override void OnAfterCollapse(TreeListViewEventArgs e)
		{
			ImageIndex = 0;
			base.OnAfterCollapse(e);
		}
		#endregion

        #region IHaveProperties Members

        /// <summary>
        /// Builds a new property bag on each read, so values are fetched from eds whenever the grid
        /// asks for them rather than being cached.
        /// </summary>
        public CanPropertyBag Property
        {
            get
            {
                return new Properties(this, eds);
            }
        }

        #endregion

        private static string AssemFolderName = "Assemblies";

        private class Properties : CanPropertyBag
		{
			private Eds.DeviceNet.DnEds eds;

			private AssemFolder assemFolder;
            
            #region Constructors

			public Properties(AssemFolder af, Eds.DeviceNet.DnEds eds)
			{
				this.assemFolder = af;
				this.eds = eds;

                // The revision is shown as an int and the comment as a single-line string edited
                // through CommentEditor; both sit under the misc category.
                Properties.Add(new PropertySpec(RM.GetString("properties.revision"), typeof(int),
                    RM.GetString("properties.misc"),
                    RM.GetString("properties.desc.revision")));
                Properties.Add(new PropertySpec(RM.GetString("properties.comment"), typeof(string),
                    RM.GetString("properties.misc"),
                    RM.GetString("properties.desc.assemblyComment"), null,
                    typeof(BraveNex.CommentEditor),
                    typeof(BraveNex.CommentEditor.SingleLineStringConverter)));
			}

            #endregion

            #region support functions

			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				string property = e.Property.Name;
                // Stored comments use bare \n line breaks; they are widened to \r\n so Windows
                // edit controls show them as line breaks. Unknown names fall back to the base bag.
                if (property == RM.GetString("properties.revision"))
                    e.Value = eds.AssemblySection.Revision;
                else if (property == RM.GetString("properties.comment"))
                    e.Value = eds.AssemblySection.Comment.Replace("\n", "\r\n");
				else
					base.OnGetValue(e);
			}

			protected override void OnSetValue(PropertySpecEventArgs e)
			{
				DoSetProperty(e.Property.Name, e.Value);
			}

			// This is made a separate function so that the 
			// ModuleToolForm can set these properties somewhat silently
			public void DoSetProperty( string property, object value )
			{
				// Routes the change through the command processor instead of writing eds directly,
				// so each edit runs as a command.
				assemFolder.cp.Do(new SetPropertyCmd(eds, property, value));
			}

			/// <summary>
			/// Sets one assembly section property. It cannot be undone: Reversible and Undo both
			/// report false.
			/// </summary>
			private class SetPropertyCmd : ICommand
			{
				private Eds.DeviceNet.DnEds eds;
                private string property;
                private object value;
                
                #region Constructors

				public SetPropertyCmd(Eds.DeviceNet.DnEds eds, string property, object value)
				{
					this.eds = eds;
					this.property = property;
					this.value = value;
				}

                #endregion

                #region ICommand Members

                public bool Reversible
                {
                    get
                    {
                        return false;
                    }
                }

                public bool Undo()
                {
                    return false;
                }

                public string Name
                {
                    get
                    {
                        // Label built from the localized format, with the property name as {0} and
                        // the new value as {1}.
                        return string.Format(RM.GetString("command.setPropertyTo"), property, value);
                    }
                }

				public bool Do()
				{
                    // The revision relies on value being a boxed int, as its spec declares. The
                    // comment is narrowed from \r\n back to \n, the reverse of OnGetValue, and a
                    // null comment is stored as null. Any other name leaves eds unchanged and
                    // returns false.
                    if (property == RM.GetString("properties.revision"))
                        eds.AssemblySection.Revision = (int)value;
                    else if (property == RM.GetString("properties.comment"))
                        eds.AssemblySection.Comment = value == null ? null : ((string)value).Replace("\r\n", "\n");
					else
						return false;
					return true;
				}
                #endregion
			}

            #endregion
		}
	}
}
