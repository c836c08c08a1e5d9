/*
 * Same assembly row behaviour, but for proxied assembly nodes. Its own icon replaces the one set
 * by the base constructor, and deleting it removes the node from the section's proxied collection.
 */
using System;
using System.Windows.Forms;

using Eds.DeviceNet;
using static DeviceNetEdsEditor.EdsTree;
using Command;

namespace DeviceNetEdsEditor.Items
{
	internal class ProxiedAssemItem : AssemItem
	{
	    /// <summary>
	    /// Hides the base property with the narrower type; the cast holds because the constructor
	    /// only accepts a ProxiedAssemNode.
	    /// </summary>
	    public new ProxiedAssemNode AssemNode 
	    {
	        get 
	        {
	            return (ProxiedAssemNode)base.AssemNode;            
	        }
	    }

        public ProxiedAssemItem(ICommandProcessor cp, ProxiedAssemNode assemNode) : base(cp, assemNode)
		{
			// Runs after the base constructor, so it overwrites the plain assembly icon.
			ImageIndex = (int)EdsTree.Icon.ProxiedAssem;
	    }

		#region Commands

		/// <summary>
		/// Delete an assembly via command pattern
		/// </summary>
		class DeleteCmd : ICommand
		{
			private DnEds eds;
			private ProxiedAssemItem delAssem;
			public DeleteCmd(DnEds e, ProxiedAssemItem p)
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
                    return string.Format(RM.GetString("command.deleteProxiedAssem"), delAssem.Text);
				}
			}

			public bool Do()
			{
				int cnt = eds.AssemblySection.ProxiedAssemNodes.Count;
				eds.AssemblySection.ProxiedAssemNodes.Remove(delAssem.AssemNode);
				// Reports success only if the proxied collection actually shrank.
				return eds.AssemblySection.ProxiedAssemNodes.Count < cnt;
			}
		}

		#endregion

		internal override ICommand DeleteAssemCmd(DnEds eds, object value)
		{
			return new DeleteCmd(eds, (ProxiedAssemItem)value);
		}
	}
}
