/*
 * Shows one member of an assembly as a row in the EDS tree, keeps that row's text and icon in step
 * with the member, and exposes the member's size and reference in a property grid. Edits from the
 * grid pass through AssemMemberProperties to DoSetSize or DoSetReference. Those wrap the change in
 * a command and hand it to the shared ICommandProcessor. The member then raises Modified, which
 * member_Modified turns into a refresh of the row. Deleting goes through the parent assembly item
 * rather than changing the tree directly.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using Eds.DeviceNet;

using static DeviceNetEdsEditor.EdsTree;

using Command;
using ControlsBase;

namespace DeviceNetEdsEditor.Items
{
	/// <summary>
	/// Summary description for AssemMemberItem.
	/// </summary>
	internal class AssemMemberItem : Item, IHaveProperties, IRemoveable
	{
		AssemNode.Member member;
		ICommandProcessor cp;

		public AssemNode.Member Member 
		{
			get {return member;}
		}

		public AssemMemberItem(ICommandProcessor cp, AssemNode.Member member)
			: base(string.Empty)
		{
			this.cp = cp;
			this.member = member;
			
			// The base row is built with empty text, so both the icon and the text must be set
			// here from the member before the row is first drawn.
			UpdateItemIcon();
			UpdateItemText();

			member.Modified += new AssemNode.Member.ModifiedDelegate(member_Modified);
		}

		/// <summary>
		/// With a valid size the row reads "size, reference", for example "8, Param3". Otherwise it
		/// shows only the reference.
		/// </summary>
		void UpdateItemText()
		{
			if (member.SizeValid)
				Text = string.Format("{0}, {1}", member.Size, member.Reference);
			else
				Text = string.Format("{0}", member.Reference);
		}

		void UpdateItemIcon()
		{
			string reference = member.Reference;
			// Substring(0,5) below needs at least five characters. A shorter reference is replaced
			// by "NoIcon", whose first five characters "NoIco" match no case and fall to the
			// default icon.
			if (reference.Length < 5)
				reference="NoIcon";

			switch (reference.Substring(0,5))
			{
				case "Param":
					ImageIndex = 10;
					break;

				case "Assem":
					ImageIndex = 13;
					break;

				case "Proxy":
					// Both "ProxyParam…" and "ProxyAssem…" start with "Proxy", so the longer
					// prefix picks between icon 11 and icon 14.
					ImageIndex = (reference.StartsWith("ProxyParam")) ? 11 : 14;
					break;

				case "Proxi":
					// "ProxiedParam…" and "ProxiedAssem…" share the five letters "Proxi", so the
					// longer prefix picks between icon 12 and icon 15.
					ImageIndex = (reference.StartsWith("ProxiedParam")) ? 12 : 15;
					break;

				default:
					ImageIndex = 16;
					break;
			}
		}

		void member_Modified(object sender, AssemNode.Member.ModifiedArgs args)
		{
			// A size change only alters the text. A reference change can also change the icon, so
			// both are rebuilt. Any other kind of change is ignored.
			switch (args.Modified)
			{
				case AssemNode.Member.ModifiedArgs.ModifiedEle.Size:
					UpdateItemText();
					break;

				case AssemNode.Member.ModifiedArgs.ModifiedEle.Reference:
					UpdateItemIcon();
					UpdateItemText();
					break;
			}
		}

		#region IHaveProperties Members

		public ControlsBase.CanPropertyBag Property
		{
			get
			{
				// A row not yet placed in a tree has no EDS to read from, so no property bag is
				// offered.
				if (this.ListView == null) return null;

				DnEds eds = ((EdsTree)ListView).Eds;

				// A new bag is built on each read, so the reference drop-down always lists the
				// parameters and assemblies that exist at that moment.
				return new AssemMemberProperties(this, eds);
			}
		}

		#endregion

		/// <summary>
		/// Fills the reference drop-down from the EDS. Each group gets a heading line, and its
		/// entries are indented by two spaces, such as "  Param3 - Speed". The special keywords
		/// always come first, and a parameter or assembly group appears only if it has at least one
		/// node.
		/// </summary>
		private class ParamAssemTypeConverter : StringConverter
		{
			string[] strings;
			private StandardValuesCollection stringsCollection = null;
			
			public ParamAssemTypeConverter(DnEds eds)
			{
				ArrayList list = new ArrayList();

				list.Add(RM.GetString("specialKeywords"));
				foreach(string str in AssemNode.Member.ReferenceKeywords)
					list.Add("  "+str);

				if (eds.ParamsSection.ParamNodes.Count > 0)
				{
					list.Add("Param");
					foreach (ParamNode pn in eds.ParamsSection.ParamNodes)
						list.Add(string.Format("  Param{0} - {1}", pn.Number, pn.ParameterName));
				}

				if (eds.ParamsSection.ProxyParamNodes.Count > 0)
				{
					list.Add("ProxyParam");
					foreach (ProxyParamNode ppn in eds.ParamsSection.ProxyParamNodes)
						list.Add(string.Format("  ProxyParam{0} - {1}", ppn.Number, ppn.ParameterName));
				}

				if (eds.ParamsSection.ProxiedParamNodes.Count > 0)
				{
					list.Add("ProxiedParam");
					foreach (ProxiedParamNode pdn in eds.ParamsSection.ProxiedParamNodes)
						list.Add(string.Format("  ProxiedParam{0} - {1}", pdn.Number, pdn.ParameterName));
				}
				

				if (eds.AssemblySection.AssemNodes.Count > 0)
				{
					list.Add("Assem");
					foreach (AssemNode an in eds.AssemblySection.AssemNodes)
						list.Add(string.Format("  Assem{0} - {1}", an.Number, an.Name));
				}

				if (eds.AssemblySection.ProxyAssemNodes.Count > 0)
				{
					list.Add("ProxyAssem");
					foreach (ProxyAssemNode pan in eds.AssemblySection.ProxyAssemNodes)
						list.Add(string.Format("  ProxyAssem{0} - {1}", pan.Number, pan.Name));
				}

				if (eds.AssemblySection.ProxiedAssemNodes.Count > 0)
				{
					list.Add("ProxiedAssem");
					foreach (ProxiedAssemNode pan in eds.AssemblySection.ProxiedAssemNodes)
						list.Add(string.Format("  ProxiedAssem{0} - {1}", pan.Number, pan.Name));
				}

				strings = (string[])list.ToArray(typeof(string));
				
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				// The collection is built once per converter from the list made in the
				// constructor, then reused.
				if(stringsCollection == null)
					stringsCollection = new StandardValuesCollection(strings);
				return stringsCollection;
			}

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				// A non-exclusive list lets the user type a reference that is not in the
				// drop-down.
				return false;
			}
		}

		class AssemMemberProperties : CanPropertyBag
		{
			AssemMemberItem memberItem;
			AssemNode.Member member;
			DnEds eds;
			
			/// <summary>
			/// Holds the same heading texts the converter writes, in the same order. Index 1 to 6
			/// are the parameter and assembly prefixes that RefreshDescription checks.
			/// </summary>
			static string[] prefixe;

			public AssemMemberProperties(AssemMemberItem memberItem, DnEds eds)
			{
				this.eds = eds;
				this.memberItem = memberItem;
				this.member = memberItem.member;

				Properties.Add(new PropertySpec(
					RM.GetString("properties.size"), typeof(string),
					RM.GetString("properties.misc"), 
					RM.GetString("properties.desc.size") ));
				
				// This is added second, so it is Properties[1], the entry whose description
				// RefreshDescription rewrites.
				Properties.Add(new PropertySpec(
					RM.GetString("properties.reference"), typeof(string), 
					RM.GetString("properties.misc"), 
					string.Empty,
					new ParamAssemTypeConverter(eds)));

				RefreshDescription();
			}
			
			static AssemMemberProperties()
			{
				prefixe = new string[]{RM.GetString("specialKeywords"), "Param", "ProxyParam", "ProxiedParam",
										"Assem", "ProxyAssem", "ProxiedAssem"};
			}

			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				string property = e.Property.Name;

				// Properties are matched by their localized display names, so these lookups must
				// use the same resource keys as the PropertySpecs built in the constructor.
				if (property == RM.GetString("properties.size"))
					e.Value = member.Size;

				else if (property == RM.GetString("properties.reference"))
					e.Value = member.Reference;
				
				else
					base.OnGetValue (e);
			}

			protected override void OnSetValue(PropertySpecEventArgs e)
			{
				string property = e.Property.Name;

				if (property == RM.GetString("properties.size"))
				{
					memberItem.DoSetSize((string) e.Value);
				}

				else if (property == RM.GetString("properties.reference"))
				{
					string reference = (string) e.Value;
				
					// Trimming removes the two-space indent that the drop-down puts before each
					// entry.
					reference = reference.Trim();
					
					// Picking a group heading such as "Param" is not a reference, so the edit is
					// dropped.
					foreach(string s in prefixe)
						if (s == reference) 
							return;

					foreach(string s in prefixe)
						if (reference.StartsWith(s))
						{
							// Only the part before the first space is kept. For example,
							// "ProxyParam2 - Gain" becomes "ProxyParam2". Text that starts with no
							// prefix, such as a typed keyword, is passed on whole.
							reference = reference.Split(' ')[0];
							break;
						}

					memberItem.DoSetReference(reference);
					// The description is refreshed after the command runs, so the hint reflects
					// the new reference.
					RefreshDescription();
				}
				
				else
					base.OnSetValue (e);
			}

			/// <summary>
			/// Sets the hint of the reference property (Properties[1]) to the size of the
			/// referenced parameter or assembly. The text after the prefix must parse as a ushort,
			/// so "Param12" gives 12. Any other text leaves the hint empty.
			/// </summary>
			void RefreshDescription()
			{
				// A reference whose prefix matches but whose number finds no node falls through to
				// the later checks and ends with an empty hint. "Param" cannot also match
				// "ProxyParam" or "ProxiedParam", because those do not start with "Param".
				if (member.Reference.StartsWith(prefixe[1]))
				{
					int number = ParseNumber(member.Reference, prefixe[1]);
					foreach(ParamNode pn in eds.ParamsSection.ParamNodes)
						if (pn.Number == number)
						{
							this.Properties[1].Description =
								string.Format(RM.GetString("desc.sizeOfParameterIs"), pn.ParameterName, pn.DataSize);
							CommonWindows.Instance.PropertyEditor.Refresh();
							return;
						}
				}

				if (member.Reference.StartsWith(prefixe[2]))
				{
					int number = ParseNumber(member.Reference, prefixe[2]);
					foreach(ProxyParamNode ppn in eds.ParamsSection.ProxyParamNodes)
						if (ppn.Number == number)
						{
							this.Properties[1].Description =
								string.Format(RM.GetString("desc.sizeOfProxyParameterIs"), ppn.ParameterName, ppn.DataSize);
							CommonWindows.Instance.PropertyEditor.Refresh();
							return;
						}
				}
				if (member.Reference.StartsWith(prefixe[3]))
				{
					int number = ParseNumber(member.Reference, prefixe[3]);
					foreach(ProxiedParamNode pdn in eds.ParamsSection.ProxiedParamNodes)
						if (pdn.Number == number)
						{
							this.Properties[1].Description =
								string.Format(RM.GetString("desc.sizeOfProxiedParameterIs"), pdn.ParameterName, pdn.DataSize);
							CommonWindows.Instance.PropertyEditor.Refresh();
							return;
						}
				}
				if (member.Reference.StartsWith(prefixe[4]))
				{
					int number = ParseNumber(member.Reference, prefixe[4]);
					foreach(AssemNode an in eds.AssemblySection.AssemNodes)
						if (an.Number == number)
						{
							this.Properties[1].Description =
								string.Format(RM.GetString("desc.sizeOfAssemblyIs"), an.Name, an.TheSize);
							CommonWindows.Instance.PropertyEditor.Refresh();
							return;
						}
				}
				if (member.Reference.StartsWith(prefixe[5]))
				{
					int number = ParseNumber(member.Reference, prefixe[5]);
					foreach(ProxyAssemNode pan in eds.AssemblySection.ProxyAssemNodes)
						if (pan.Number == number)
						{
							this.Properties[1].Description =
								string.Format(RM.GetString("desc.sizeOfProxyAssemblyIs"), pan.Name, pan.TheSize);
							CommonWindows.Instance.PropertyEditor.Refresh();
							return;
						}
				}
				if (member.Reference.StartsWith(prefixe[6]))
				{
					int number = ParseNumber(member.Reference, prefixe[6]);
					foreach(ProxiedAssemNode pan in eds.AssemblySection.ProxiedAssemNodes)
						if (pan.Number == number)
						{
							this.Properties[1].Description =
								string.Format(RM.GetString("desc.sizeOfProxiedAssemblyIs"), pan.Name, pan.TheSize);
							CommonWindows.Instance.PropertyEditor.Refresh();
							return;
						}
				}

				this.Properties[1].Description = string.Empty;
				
			}

			/// <summary>
			/// Returns -1 when the text after the prefix is empty, is not a number, or lies outside
			/// the ushort range. For example, "Param" gives -1, and so does "Param70000". Since -1
			/// is below the ushort range, it never equals a value that a successful parse returns.
			/// </summary>
			private static int ParseNumber(string reference, string prefix)
			{
				try
				{
					return ushort.Parse(reference.Substring(prefix.Length));
				}
				catch (FormatException)
				{
					return -1;
				}
				catch (OverflowException)
				{
					return -1;
				}
			}
		}

		public void DoSetReference(string reference)
		{
			// The change runs through the command processor rather than being set on the member
			// directly, so it is recorded as a command. Row updates follow from the member's
			// Modified event.
			cp.Do(new SetReferenceCmd(member, reference));
		}

		private class SetReferenceCmd : ICommand
		{
			AssemNode.Member member;
			string reference;

			public SetReferenceCmd(AssemNode.Member member, string reference)
			{
				this.member = member;
				this.reference = reference;
			}

			#region ICommand Members

			/// <summary>
			/// This command cannot be undone: Undo does nothing and reports false.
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
					// The command's name is a localized template filled with the new reference.
					return string.Format(RM.GetString("command.setReference"), reference);
				}
			}

			public bool Do()
			{
				// Sets the member's reference. The row refreshes through member_Modified when the
				// member reports the change.
				member.Reference = reference;
				return true;
			}

			#endregion
		}

		public void DoSetSize(string size)
		{ 
			// Like DoSetReference, this passes the raw size string to a command run by the shared
			// processor.
			cp.Do(new SetSizeCmd(member, size));
		}

		private class SetSizeCmd : ICommand
		{
			AssemNode.Member member;
			string size;

			public SetSizeCmd(AssemNode.Member member, string size)
			{
				this.member = member;
				this.size = size;
			}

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
					return string.Format(RM.GetString("command.setSize"), size);
				}
			}

			/// <summary>
			/// Stores the size string unchanged. Any check of its validity is left to the member,
			/// which reports it through SizeValid.
			/// </summary>
			public bool Do()
			{
				member.Size = size;
				return true;
			}

			#endregion
		}

		#region IRemoveable Members

		public void DoDelete(DnEds eds, object value)
		{
			// The row to delete is taken from value, not from this instance.
			AssemMemberItem aMem = (AssemMemberItem) value;

			// A row outside a tree, or under a parent that is not an assembly item, is left alone.
			// Otherwise the parent assembly removes the member.
			if (aMem.Parent == null) return;

			if (!(aMem.Parent is IAnyAssemItem))
				return;

			IAnyAssemItem assem = (IAnyAssemItem) aMem.Parent;
			assem.DoRemoveMember(aMem.Member);
		}

		#endregion
	}
}
