/*
 * Tree-list row for a proxy assembly node. It shows the node's number and name, builds one member
 * row per member when expanded and clears them on collapse. The node's Inserted and Removed events
 * keep those rows in step while the entry is open. A property bag shows either values or comments.
 * Every edit, member change and delete is wrapped in a command and passed to the command
 * processor. The member add, remove and move commands are shared with AssemItem, but delete
 * targets the proxy list. The three event handlers attached in the constructor must be detached in
 * Remove.
 */
using System;
using System.Windows.Forms;

using Eds.DeviceNet;
using static DeviceNetEdsEditor.EdsTree;
using Command;
using Eds.DeviceNet.Collections;
using ControlsBase;

namespace DeviceNetEdsEditor.Items
{
	/// <summary>
	/// Tree entry for a proxy assembly. It mirrors AssemItem, but its number is edited as text.
	/// </summary>
	internal class ProxyAssemItem : Item, ControlsBase.IHaveProperties, IAnyAssemItem, IRemoveable
	{
	    /// <summary>
	    /// Every edit goes through this processor rather than changing the node directly, including
	    /// property, comment, member and delete changes.
	    /// </summary>
	    private ICommandProcessor cp;
	    /// <summary>
	    /// The node shown by this row. It is set once in the constructor, and its events drive the
	    /// row text and the child rows.
	    /// </summary>
	    private ProxyAssemNode assemNode;

	    public ProxyAssemNode AssemNode 
	    {
	        get 
	        {
	            return assemNode;            
	        }
	    }

		/// <summary>
		/// The base gets an empty text because UpdateItemText sets the real text straight after the
		/// fields are assigned.
		/// </summary>
		public ProxyAssemItem(ICommandProcessor cp, ProxyAssemNode assemNode) : base(string.Empty)
		{
		    this.cp = cp;
		    this.assemNode = assemNode;
			this.ImageIndex = (int)EdsTree.Icon.ProxyAssem;

			UpdateItemText();
			// Detached again in Remove. Otherwise the node keeps calling back into a row that has
			// been removed.
			assemNode.Modified +=new ProxyAssemNode.ModifiedDelegate(assemNode_Modified);
            assemNode.Members.Inserted += new CollectionWithEvents.CollectionChange(Members_Inserted);
            assemNode.Members.Removed += new CollectionWithEvents.CollectionChange(Members_Removed);
		}

        /// <summary>
        /// A new delegate over the same target and method compares equal to the one attached in the
        /// constructor, so these lines detach exactly those handlers before the row goes.
        /// </summary>
        public override void Remove()
        {
            assemNode.Modified -= new ProxyAssemNode.ModifiedDelegate(assemNode_Modified);
            assemNode.Members.Inserted -= new CollectionWithEvents.CollectionChange(Members_Inserted);
            assemNode.Members.Removed -= new CollectionWithEvents.CollectionChange(Members_Removed);
            base.Remove();
        }

        /// <summary>
        /// Joins number and name, so Number 100 and Name "Out" give "100 - Out". It runs at
        /// construction and whenever the node reports that either value changed.
        /// </summary>
        private void UpdateItemText()
        {
            Text = assemNode.Number + " - " + assemNode.Name;
        }

		/// <summary>
		/// Taken from the model count because member rows exist only while expanded, so a collapsed
		/// entry with members still shows its expand marker.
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
			// The member rows are rebuilt on each expand and cleared on collapse, so they always
			// match the model.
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

			// Removing from the end keeps the remaining indexes valid as the list shrinks. A row
			// left behind would appear twice, because the next expand adds every member again.
			while (Items.Count > 0)
				Items[Items.Count - 1].Remove();
		}

		/// <summary>
		/// Only number and name appear in the row text, so other modified elements need no update
		/// here.
		/// </summary>
		private void assemNode_Modified(object sender, ProxyAssemNode.ModifiedArgs args)
		{
			switch (args.Modified)
			{
				case ProxyAssemNode.ModifiedArgs.ModifiedEle.Number:
				case ProxyAssemNode.ModifiedArgs.ModifiedEle.Name:
					UpdateItemText();
					break;
			}
		}

		// listen for addition of new members
		private void Members_Inserted(int index, object value)
		{
			// The members collection raises untyped values, so nulls and anything that is not a
			// member are ignored.
			if (value == null || !(value is AssemNode.Member))
				return;
			AssemNode.Member member = (AssemNode.Member)value;
			AssemMemberItem assemitem = null;
			// Expanding creates the new member's row too, so here it is located rather than
			// inserted.
			if (!IsExpanded)
			{
				Expand();
				assemitem = Find(member);
			}
			else
			{
				// The index comes from the model order. If the member is absent, i ends at Count
				// and the row is appended.
				int i = 0;
				for (; i < AssemNode.Members.Count; i++)
					if (AssemNode.Members[i] == member)
						break;
				Items.MyInsert(i, assemitem = new AssemMemberItem(cp, member));
			}
			// Find can return null, so a row is selected only when one was found or created.
			// Selecting it shows the new member to the user.
			if (assemitem != null)
				ListView.SingleSelect(assemitem.Index);
		}

		private void Members_Removed(int index, object value)
		{
			// A collapsed entry holds no member rows, and the next expand builds them from the
			// model, which no longer holds the removed member.
			if (!IsExpanded)
				return;
			if (value == null || !(value is AssemNode.Member))
				return;
			AssemNode.Member member = (AssemNode.Member)value;
			AssemMemberItem assemitem = Find(member);
			// A member with no matching row is skipped without error.
			if (assemitem == null)
				return;
			Items.Remove(assemitem);
		}

		/// <summary>
		/// Linear search by reference over the child rows. Every child is cast to AssemMemberItem,
		/// so only member rows may ever be added under this entry.
		/// </summary>
		private AssemMemberItem Find(AssemNode.Member member)
		{
			for (int cnt = Items.Count, i=0; i<cnt; i++)
				if (((AssemMemberItem)Items[i]).Member == member)
					return (AssemMemberItem)Items[i];
			return null;
		}

		#region IHaveProperties Members
		/// <summary>
		/// A new bag is built on each read, so it reflects the current comment mode and the node's
		/// current values.
		/// </summary>
		public CanPropertyBag Property
		{
			get 
			{
			    return new Properties(this);
			}
		}
		
	    /// <summary>
	    /// Property grid view of the proxy assembly. While commentProperties is set, all reads and
	    /// writes go to the comment adapter instead of the node's values.
	    /// </summary>
	    class Properties : CanPropertyBag
	    {
	        ProxyAssemItem assemItem;
	        ProxyAssemNode assemNode;

	        CommentProperties commentProperties = null;

            public static void AddParameters(PropertyBag.PropertySpecCollection Properties)
            {
                // Number is declared as a string here, so SetPropertyCmd has to parse it back to
                // an int.
                Properties.Add(new PropertySpec(RM.GetString("properties.number"), typeof(string), RM.GetString("properties.misc"),
                    RM.GetString("properties.desc.assemblyNumber")));
                Properties.Add(new PropertySpec(RM.GetString("properties.name"), typeof(string), RM.GetString("properties.misc"),
                    RM.GetString("properties.desc.assemblyName")));
                // Path and size have no description text in this view.
                Properties.Add(new PropertySpec(RM.GetString("properties.path"), typeof(string), RM.GetString("properties.misc"), string.Empty));
                Properties.Add(new PropertySpec(RM.GetString("properties.size"), typeof(string), RM.GetString("properties.misc"), string.Empty));
                // Reuses the descriptor checked-list editor from AssemItem.
                Properties.Add(new PropertySpec(RM.GetString("properties.descriptor"), typeof(string),
                    RM.GetString("properties.misc"), RM.GetString("properties.desc.descriptor2"), null, typeof(AssemItem.DescriptorTypeEditor), null));
            }

            public Properties(ProxyAssemItem assemItem)
            {
                this.assemItem = assemItem;
                assemNode = assemItem.assemNode;

                this.ShowToolbar = ShowPropertyToolbar.Yes;
                // Refresh fills the spec list, so the bag can be used as soon as it is
                // constructed.
                Refresh(CommonWindows.Instance.PropertyEditor);
            }

            /// <summary>
            /// The whole spec list is rebuilt each time, and commentProperties is set or cleared
            /// here, which decides how later reads and writes are routed.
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
            /// Properties are matched by their localized display name, so the specs and these
            /// comparisons must use the same resource keys. The number is read as text to fit its
            /// string spec.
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
                    e.Value = assemNode.Number.ToString();
                if (Name == RM.GetString("properties.name"))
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
                // Only string values are passed on. Both plain and comment mode expect strings
                // here.
                if (e.Value is string == false)
                    return;

                if (commentProperties != null)
                {
                    commentProperties.OnSetValue(e);
                    return;
                }

                assemItem.DoSetProperty(e.Property.Name, e.Value);
            }
	    }

	    /// <summary>
	    /// Comment-mode adapter that offers the same properties as plain strings, apart from the
	    /// number, which has no comment field.
	    /// </summary>
	    public class CommentProperties
	    {
            ProxyAssemItem assemItem;
            ProxyAssemNode assemNode;

            public CommentProperties(ProxyAssemItem assemItem)
            {
                this.assemItem = assemItem;
                assemNode = assemItem.assemNode;
            }

            public void AddParameters(PropertyBag.PropertySpecCollection Properties)
            {
                ProxyAssemItem.Properties.AddParameters(Properties);
                // Depends on AddParameters listing the number property first.
                Properties.RemoveAt(0);   // remove number property
                // Comments are free text, so the type is forced to string and the editor and
                // converters are cleared, which drops the descriptor's checked-list editor.
                foreach (PropertySpec p in Properties) 
                {
                    p.TypeName = typeof(string).FullName;
                    p.EditorTypeName = null;
                    p.ConverterTypeName = null;
                    p.Converter = null;
                }
            }

            /// <summary>
            /// A name without a comment field leaves e.Value unchanged.
            /// </summary>
            public void OnGetValue(PropertySpecEventArgs e)
            {
                string Name = e.Property.Name;

                if (Name == RM.GetString("properties.name"))
                    e.Value = assemNode.NameComment;
                else if (Name == RM.GetString("properties.path"))
                    e.Value = assemNode.PathComment;
                else if (Name == RM.GetString("properties.size"))
                    e.Value = assemNode.SizeComment;
                else if (Name == RM.GetString("properties.descriptor"))
                    e.Value = assemNode.DescriptorComment;
            }

            /// <summary>
            /// The string cast holds because the bag's OnSetValue passes only string values on to
            /// this method.
            /// </summary>
            public void OnSetValue(PropertySpecEventArgs e)
            {
                assemItem.DoSetComment(e.Property.Name, (string)e.Value);
            }
        }

	    #region Commands

	    /// <summary>
	    /// Applies one property edit to the proxy node. The value arrives as a string from the
	    /// grid, and the number is parsed back to an int.
	    /// </summary>
	    class SetPropertyCmd : ICommand
        {
            ProxyAssemNode assemNode;
		    string property;
		    object value;

            public SetPropertyCmd(ProxyAssemNode assemNode, string property, object value)
		    {
			    this.assemNode = assemNode;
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
			        // A null value gets its own "invalid" command text instead of showing an empty
			        // value.
			        if (this.value == null)
				        return string.Format(RM.GetString("command.settingPropertyInvalid"), property);
			        else 
				        return string.Format(RM.GetString("command.setPropertyTo"), property, this.value);
		        }
		    }

            public bool Do()
		    {
			    // int.Parse throws on text that is not a number, for example "12a" or an empty
			    // string, and the number is then left unchanged.
			    if (property == RM.GetString("properties.number"))
				    assemNode.Number = int.Parse((string)this.value);
			    else if (property == RM.GetString("properties.name"))
				    assemNode.Name = (string)this.value;
			    else if (property == RM.GetString("properties.path"))
				    assemNode.Path = (string)this.value;
			    else if (property == RM.GetString("properties.size"))
				    assemNode.Size = (string)this.value;
			    else if (property == RM.GetString("properties.descriptor"))
				    assemNode.Descriptor = (string)this.value;
			    else
				    return false;
			    // An unknown property name has already returned false, so reaching here means one
			    // field was set.
			    return true;
		    }
	    }

	    /// <summary>
	    /// Writes one comment field. The number has no comment, so its name falls to the false
	    /// branch.
	    /// </summary>
	    class SetCommentCmd : ICommand
        {
            ProxyAssemNode assemNode;
		    string property;
		    string comment;

            public SetCommentCmd(ProxyAssemNode assemNode, string property, string comment)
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
        /// Delete an assembly via command pattern
        /// </summary>
        class DeleteCmd : ICommand
		{
			private DnEds eds;
			private ProxyAssemItem delAssem;
			public DeleteCmd(DnEds e, ProxyAssemItem p)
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


			/// <summary>
			/// Built from the row text, so an entry shown as "7 - Config" names that entry in the
			/// command's description.
			/// </summary>
			public string Name
			{
				get
				{
                    return string.Format(RM.GetString("command.deleteProxyAssem"), delAssem.Text);
				}
			}

			public bool Do()
			{
				// The delete counts as successful only if the proxy list actually shrank.
				int cnt = eds.AssemblySection.ProxyAssemNodes.Count;
				eds.AssemblySection.ProxyAssemNodes.Remove(delAssem.assemNode);
				return eds.AssemblySection.ProxyAssemNodes.Count < cnt;
			}
		}

		#endregion 


	    #endregion

		#region IAnyAssemItem Members
        bool IAnyAssemItem.CanMove
        {
            get
            {
                // The node is asked through IContainMembers whether its members may be reordered.
                return ((IContainMembers)AssemNode).ICanMove;
            }
        }

	    public void DoAddMember()
	    {
		    // The member commands are shared with AssemItem because both node types implement
		    // IContainMembers.
		    cp.Do(new AssemItem.AddMemberCmd(AssemNode));
	    }

	    public void DoRemoveMember(AssemNode.Member member)
	    {
		    cp.Do(new AssemItem.RemoveMemberCmd(AssemNode, member));
	    }

	    /// <summary>
	    /// Returns what the command processor reports for the move, so callers can tell when a
	    /// member could not move further in the chosen direction.
	    /// </summary>
	    public bool DoMoveMember(AssemItem.Direction direction, AssemNode.Member member)
	    {
		    return cp.Do(new AssemItem.MoveMemberCmd(direction, AssemNode, member));
	    }

        #endregion 

        #region IRemoveable Members
		/// <summary>
		/// The value is cast to ProxyAssemItem, so only a proxy entry may be passed. The delete
		/// removes the node from the proxy list, not from the plain assembly list.
		/// </summary>
		void IRemoveable.DoDelete(DnEds eds, object value)
		{
		    cp.Do(new DeleteCmd(eds, (ProxyAssemItem)value));
		}

		#endregion

		/// <summary>
		/// Wraps the edit in a command so every property change takes the processor's path rather
		/// than setting the node directly.
		/// </summary>
		public void DoSetProperty(string property, object value)
		{
			cp.Do(new SetPropertyCmd(assemNode, property, value));
		}

		/// <summary>
		/// Comment edits take the same command path as property edits, through SetCommentCmd.
		/// </summary>
		public void DoSetComment(string property, string comment)
		{
			cp.Do(new SetCommentCmd(assemNode, property, comment));
		}
	}
}
