/*
 * Shows one assembly node as a tree row labelled "number - name" and keeps that row in step with
 * the model through the node's Modified, Inserted and Removed events. Child member rows exist only
 * while the row is expanded: they are built on expand and thrown away on collapse. Every edit
 * (property, comment, member add/remove/move, delete) is wrapped in a command object and run
 * through the shared command processor, and none of these commands can be undone. A nested
 * property bag shows either the assembly's values or their comments, depending on the property
 * editor's ShowComments switch.
 */
using System;
using System.Windows.Forms;

using Eds.DeviceNet;
using static DeviceNetEdsEditor.EdsTree;
using ControlsBase;
using Command;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor.Items
{
	internal class AssemItem : Item, IHaveProperties, IAnyAssemItem, IRemoveable
	{
	    /// <summary>
	    /// Model node this row displays; the property bag, the commands and the event handlers all
	    /// read or change this same instance.
	    /// </summary>
	    private AssemNode assemNode;

	    /// <summary>
	    /// Command processor that runs every edit made from this row; it is also handed on to each
	    /// member row created on expand.
	    /// </summary>
	    private ICommandProcessor cp;

	    public AssemNode AssemNode 
	    {
	        get 
	        {
	            return assemNode;            
	        }
	    }

	    /// <summary>
	    /// The base gets an empty text because UpdateItemText fills it in at once from the node.
	    /// The three event subscriptions made here stay alive until Remove undoes them.
	    /// </summary>
	    public AssemItem(ICommandProcessor cp, AssemNode assemNode) : base(string.Empty)
		{
		    this.cp = cp;
		    this.assemNode = assemNode;
		    this.ImageIndex = (int)EdsTree.Icon.Assembly;

			UpdateItemText();
		    // From here on, model changes drive the tree; Remove must be called to detach, or the
		    // node keeps this row alive.
		    assemNode.Modified += new AssemNode.ModifiedDelegate(assemNode_Modified);
            assemNode.Members.Inserted += new CollectionWithEvents.CollectionChange(Members_Inserted);
            assemNode.Members.Removed += new CollectionWithEvents.CollectionChange(Members_Removed);
		}

        public override void Remove()
        {
            // Unsubscribing with a fresh delegate works because delegates compare equal when they
            // have the same target and method.
            assemNode.Modified -= new AssemNode.ModifiedDelegate(assemNode_Modified);
            assemNode.Members.Inserted -= new CollectionWithEvents.CollectionChange(Members_Inserted);
            assemNode.Members.Removed -= new CollectionWithEvents.CollectionChange(Members_Removed);
            base.Remove ();
        }

		private void UpdateItemText()
		{
			this.Text = assemNode.Number + " - " + assemNode.Name;
		}

		/// <summary>
		/// Children exist only while expanded, so the expander is based on the model's member count
		/// rather than on Items.
		/// </summary>
		public override bool DrawPlus
		{
			get 
			{
				return assemNode.Members.Count > 0;
			}
		}

		/// <summary>
		/// OnBeforeExpand override
		/// Populate assembly members when needed
		/// </summary>
		/// <param name="e"></param>
		public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
		{
		    // Builds one member row per model member, in model order; OnAfterCollapse empties
		    // Items, so repeated expands do not duplicate rows.
		    foreach (AssemNode.Member member in assemNode.Members)
		        Items.Add(new AssemMemberItem(cp, member));
			base.OnBeforeExpand (e);
		}

	    /// <summary>
		/// OnAfterCollapse override
		/// When collapsing, then remove the member items
		/// </summary>
		/// <param name="e"></param>
		public override void OnAfterCollapse(TreeListViewEventArgs e)
		{
			base.OnAfterCollapse (e);

			// Removing from the end keeps the remaining indices stable; Items.Count reaches zero
			// after one pass per child.
			while (Items.Count > 0)
				Items[Items.Count - 1].Remove();
		}

		private void assemNode_Modified(object sender, AssemNode.ModifiedArgs args)
		{
			// Only Number and Name appear in the row text; changes to any other element are
			// ignored here.
			switch (args.Modified)
			{
				case AssemNode.ModifiedArgs.ModifiedEle.Number:
				case AssemNode.ModifiedArgs.ModifiedEle.Name:
					UpdateItemText();
					break;
			}
		}

		// listen for addition of new members
		private void Members_Inserted(int index, object value)
		{
			// The collection event is untyped, so anything that is not a member is skipped.
			if (value == null || !(value is AssemNode.Member))
				return;
			AssemNode.Member member = (AssemNode.Member)value;
			AssemMemberItem assemitem = null;
			// When collapsed, Expand builds all rows from the model, which already holds the new
			// member, so Find locates its row instead of a second one being inserted.
			if (!IsExpanded)
			{
				Expand();
				assemitem = Find(member);
			}
			else
			{
				// Finds the member's position in the model, e.g. members [A, B, C] with C new
				// gives i = 2; if it is not found, i ends at Count and the row is appended.
				int i = 0;
				for (; i < AssemNode.Members.Count; i++)
					if (AssemNode.Members[i] == member)
						break;
				Items.MyInsert(i, assemitem = new AssemMemberItem(cp, member));
			}
			// Selects the new member's row so the user sees where it landed.
			if (assemitem != null)
				ListView.SingleSelect(assemitem.Index);
		}

		private void Members_Removed(int index, object value)
		{
			// A collapsed row has no member rows, so there is nothing to take out.
			if (!IsExpanded)
				return;
			if (value == null || !(value is AssemNode.Member))
				return;
			AssemNode.Member member = (AssemNode.Member)value;
			AssemMemberItem assemitem = Find(member);
			if (assemitem == null)
				return;
			Items.Remove(assemitem);
		}

		/// <summary>
		/// Linear search by reference. The cast assumes every child is an AssemMemberItem, which
		/// holds because this class only ever adds that type.
		/// </summary>
		private AssemMemberItem Find(AssemNode.Member member)
		{
			for (int cnt = Items.Count, i=0; i<cnt; i++)
				if (((AssemMemberItem)Items[i]).Member == member)
					return (AssemMemberItem)Items[i];
			return null;
		}

	    /// <summary>
	    /// Property grid view of the assembly. It switches between value mode and comment mode on
	    /// Refresh.
	    /// </summary>
	    class Properties : CanPropertyBag
	    {
	        AssemItem assemItem;
	        AssemNode assemNode;

	        CommentProperties commentProperties = null;

            /// <summary>
            /// Adds five specs in a fixed order with Number first; CommentProperties depends on
            /// that order when it drops index 0.
            /// </summary>
            public static void AddParameters(PropertyBag.PropertySpecCollection Properties)
            {
                Properties.Add(new PropertySpec(RM.GetString("properties.number"), typeof(int), RM.GetString("properties.misc"),
                    RM.GetString("properties.desc.assemblyNumber")));
                Properties.Add(new PropertySpec(RM.GetString("properties.name"), typeof(string), RM.GetString("properties.misc"),
                    RM.GetString("properties.desc.assemblyName")));
                Properties.Add(new PropertySpec(RM.GetString("properties.path"), typeof(string), RM.GetString("properties.misc"),
                    RM.GetString("properties.desc.path")));
                Properties.Add(new PropertySpec(RM.GetString("properties.size"), typeof(string), RM.GetString("properties.misc"),
                    RM.GetString("properties.desc.assemblySize")));
                Properties.Add(new PropertySpec(RM.GetString("properties.descriptor"), typeof(string),
                    RM.GetString("properties.misc"), RM.GetString("properties.desc.descriptor2"), null, typeof(DescriptorTypeEditor), null));
            }

            /// <summary>
            /// The constructor runs Refresh right away, so the bag is filled against the shared
            /// property editor before it is first shown.
            /// </summary>
            public Properties(AssemItem assemItem)
            {
                this.assemItem = assemItem;
                assemNode = assemItem.assemNode;

                this.ShowToolbar = ShowPropertyToolbar.Yes;
                Refresh(CommonWindows.Instance.PropertyEditor);
            }

            /// <summary>
            /// Rebuilds the spec list from scratch each time. commentProperties being non-null
            /// marks comment mode for OnGetValue and OnSetValue.
            /// </summary>
            public override void Refresh(IPropertyEditor propertyEditor)
            {
                base.Refresh(propertyEditor);
                Properties.Clear();

                if (propertyEditor.ShowComments)
                {
                    commentProperties = new CommentProperties(assemItem);
                    commentProperties.AddParameters(Properties);
                }
                else
                {
                    commentProperties = null;
                    AddParameters(Properties);
                }
            }
            

            /// <summary>
            /// Specs are matched by their localized display names, so these strings must match the
            /// ones used in AddParameters and the commands.
            /// </summary>
            protected override void OnGetValue(PropertySpecEventArgs e)
            {
                if (commentProperties != null)
                {
                    commentProperties.OnGetValue(e);
                    return;
                }

                string Name = e.Property.Name;

                if (Name == RM.GetString("properties.number"))
                    e.Value = assemNode.Number;
                else if (Name == RM.GetString("properties.name"))
                    e.Value = assemNode.Name;
                else if (Name == RM.GetString("properties.path"))
                    e.Value = assemNode.Path;
                else if (Name == RM.GetString("properties.size"))
                    e.Value = assemNode.Size;
                else if (Name == RM.GetString("properties.descriptor"))
                    e.Value = assemNode.Descriptor;
                else
                    base.OnGetValue(e);
            }

            protected override void OnSetValue(PropertySpecEventArgs e)
            {
                if (commentProperties != null)
                {
                    commentProperties.OnSetValue(e);
                    return;
                }

                // Writes go through a SetPropertyCmd so the command processor runs them, rather
                // than the model being set directly.
                assemItem.DoSetProperty(e.Property.Name, e.Value);
            }
	    }

        /// <summary>
        /// Comment mode of the property bag. It shows the same specs as plain strings, and reading
        /// or writing one touches the matching comment field instead of the value.
        /// </summary>
        public class CommentProperties
        {
            AssemItem assemItem;
            AssemNode assemNode;

            public CommentProperties(AssemItem assemItem)
            {
                this.assemItem = assemItem;
                assemNode = assemItem.assemNode;
            }

            public void AddParameters(PropertyBag.PropertySpecCollection Properties)
            {
                AssemItem.Properties.AddParameters(Properties);
                // Number has no comment field on the node, so its spec is dropped; this relies on
                // Number being added first.
                Properties.RemoveAt(0);   // remove number property
                foreach (PropertySpec p in Properties) 
                {
                    // Every comment is edited as plain text, so the descriptor's checked-list
                    // editor and any converter are stripped.
                    p.TypeName = typeof(string).FullName;
                    p.EditorTypeName = null;
                    p.ConverterTypeName = null;
                    p.Converter = null;
                }
            }

            public void OnGetValue(PropertySpecEventArgs e)
            {
                string Name = e.Property.Name;

                // A name with no match leaves e.Value unset.
                if (Name == RM.GetString("properties.name"))
                    e.Value = assemNode.NameComment;
                else if (Name == RM.GetString("properties.path"))
                    e.Value = assemNode.PathComment;
                else if (Name == RM.GetString("properties.size"))
                    e.Value = assemNode.SizeComment;
                else if (Name == RM.GetString("properties.descriptor"))
                    e.Value = assemNode.DescriptorComment;
            }

            public void OnSetValue(PropertySpecEventArgs e)
            {
                // The value is cast to string, which matches the string type given to every spec
                // in comment mode.
                assemItem.DoSetComment(e.Property.Name, (string)e.Value);
            }
        }

        /// <summary>
        /// Add a new member to an assembly via command pattern
        /// </summary>
        internal class AddMemberCmd : ICommand
        {
            private IContainMembers assem;

            public AddMemberCmd(IContainMembers assem)
            {
                this.assem = assem;
            }

            /// <summary>
            /// This command and the other member and property commands below report that they
            /// cannot be reversed, and Undo just returns false.
            /// </summary>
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
                    return string.Format(RM.GetString("command.addNewMemberToAssem"), assem.Number);
                }
            }

            /// <summary>
            /// Adds a default member; the model's Inserted event then makes AssemItem expand and
            /// select the new row.
            /// </summary>
            public bool Do()
            {
                assem.Add(new AssemNode.Member());
                return true;
            }
        }

        internal class RemoveMemberCmd : ICommand
        {
            private IContainMembers assem;
            private AssemNode.Member member;

            public RemoveMemberCmd(IContainMembers assem, AssemNode.Member member)
            {
                this.assem = assem;
                this.member = member;
            }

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
                    return string.Format(RM.GetString("command.removeFromAssem"), member.Reference, assem.Number);
                }
            }

            public bool Do()
            {
                // Always reports success; the model's Removed event takes the row out of the tree
                // if it is expanded.
                assem.Remove(member);
                return true;
            }
        }

        internal class MoveMemberCmd : ICommand
        {
            private IContainMembers assem;
            private AssemNode.Member member;
            private Direction direction;

            public MoveMemberCmd(Direction direction, IContainMembers assem, AssemNode.Member member)
            {
                this.direction = direction;
                this.assem = assem;
                this.member = member;
            }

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
                    return string.Format(RM.GetString("command.moveOfAssem"), member.Reference, assem.Number, direction.ToString());
                }
            }

            public bool Do()
            {
                // Success comes from the model's Move, with true meaning up, so a move past either
                // end can report false to the processor.
                return assem.Move(member, direction == Direction.Up);
            }
        }

	    class SetPropertyCmd : ICommand
        {
            AssemNode assem;
		    string property;
		    object value;

            public SetPropertyCmd(AssemNode assem, string property, object value)
		    {
			    this.assem = assem;
			    this.property = property;
			    this.value = value;
		    }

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
				    return string.Format(RM.GetString("command.setPropertyFromAssem"), property, assem.Number);
			    }
		    }


            /// <summary>
            /// Dispatches on the localized property name. Number is cast to int, matching its
            /// typeof(int) spec, and the others to string; an unknown name returns false.
            /// </summary>
            public bool Do()
		    {
			    if (property == RM.GetString("properties.number"))
				    assem.Number = (int)value;
			    else if (property == RM.GetString("properties.name"))
				    assem.Name = (string)value;
			    else if (property == RM.GetString("properties.path"))
				    assem.Path = (string)value;
			    else if (property == RM.GetString("properties.size"))
				    assem.Size = (string)value;
			    else if (property == RM.GetString("properties.descriptor"))
				    assem.Descriptor = (string)value;
			    else
				    return false;
			    return true;
		    }
	    }

	    class SetCommentCmd : ICommand
	    {
		    AssemNode assemNode;
		    string property;
		    string comment;

		    public SetCommentCmd(AssemNode assemNode, string property, string comment)
		    {
			    this.assemNode = assemNode;
			    this.property = property;
			    this.comment = comment;
		    }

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
				    return string.Format(RM.GetString("command.setCommentOfPropertyTo"), property, comment);
			    }
		    }


		    /// <summary>
		    /// Same dispatch as SetPropertyCmd but with no Number branch, because there is no
		    /// number comment; an unknown name returns false.
		    /// </summary>
		    public bool Do()
		    {
			    if (property == RM.GetString("properties.name"))
				    assemNode.NameComment = comment;
			    else if (property == RM.GetString("properties.path"))
				    assemNode.PathComment = comment;
			    else if (property == RM.GetString("properties.size"))
				    assemNode.SizeComment = comment;
			    else if (property == RM.GetString("properties.descriptor"))
				    assemNode.DescriptorComment = comment;
			    else
				    return false;
			    return true;
		    }
	    }

		/// <summary>
		/// Supplies sixteen labels to the base checked-list editor for the descriptor value: the
		/// first is the allow-value-edit entry, and the other fifteen share the reserved label.
		/// </summary>
		public class DescriptorTypeEditor : BinaryCheckedListTypeEditor
		{
			protected override string[] GetNames()
			{
				return new string[] { 
					RM.GetString("descName.allowValueEdit"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
					RM.GetString("propname.reserved"),
				};
			}
		}

	    public enum Direction
	    {
	        Up,
            Down,
	    }

        /// <summary>
        /// Delete an assembly via command pattern
        /// </summary>
        class DeleteCmd : ICommand
	    {
		    private DnEds eds;
		    private AssemItem delAssem;
		    public DeleteCmd(DnEds e, AssemItem p)
		    {
			    eds = e;
			    delAssem = p;
		    }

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
				    return string.Format(RM.GetString("command.deleteAssem"), delAssem.Text);
			    }
		    }

		    /// <summary>
		    /// Success is judged by the collection shrinking, so a node that is not in AssemNodes
		    /// makes Do return false.
		    /// </summary>
		    public bool Do()
		    {
			    int cnt = eds.AssemblySection.AssemNodes.Count;
		    	eds.AssemblySection.AssemNodes.Remove(delAssem.assemNode);
			    return eds.AssemblySection.AssemNodes.Count < cnt;
		    }
	    }

        #region IAnyAssemItem
        bool IAnyAssemItem.CanMove
        {
            get
            {
                // ICanMove is reached through the IContainMembers interface, so the cast is
                // needed.
                return ((IContainMembers)AssemNode).ICanMove;
            }
        }

	    public void DoAddMember()
	    {
		    cp.Do(new AddMemberCmd(AssemNode));
	    }

	    public void DoRemoveMember(AssemNode.Member member)
	    {
		    cp.Do(new RemoveMemberCmd(AssemNode, member));
	    }

	    public bool DoMoveMember(Direction direction, AssemNode.Member member)
	    {
		    return cp.Do(new MoveMemberCmd(direction, AssemNode, member));
	    }
        #endregion 
        
        #region IHaveProperties Members
        /// <summary>
        /// Builds a new bag on every access, and its constructor refreshes it, so it always shows
        /// the node's current values.
        /// </summary>
        public CanPropertyBag Property
	    {
	        get 
	        {
	            return new Properties(this);
	        }
	    }
	    #endregion

		#region IRemoveable Members

		/// <summary>
		/// Virtual so that a subclass can return a delete command that works on a different
		/// collection of the section. The value must be an AssemItem, or the cast throws.
		/// </summary>
		internal virtual Command.ICommand DeleteAssemCmd(DnEds eds, object value)
		{
			return new DeleteCmd(eds, (AssemItem)value);
		}


		/// <summary>
		/// Runs through the same command processor as every other edit, using whichever delete
		/// command the runtime type supplies.
		/// </summary>
		void IRemoveable.DoDelete(DnEds eds, object value)
		{
			cp.Do(DeleteAssemCmd(eds, value));
		}

		#endregion

		public void DoSetProperty(string property, object value)
		{
			cp.Do(new SetPropertyCmd(assemNode, property, value));
		}

		public void DoSetComment(string property, string comment)
		{
			cp.Do(new SetCommentCmd(assemNode, property, comment));
		}
	}
}
