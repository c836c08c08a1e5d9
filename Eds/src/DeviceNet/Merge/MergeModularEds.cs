/*
 * Builds a LinearEds from a rack EDS and its module EDS files. For each proxied assembly a module
 * declares, it clones the rack's proxy assembly with the same number. It then inserts the member
 * lists that all modules give for that number right after the rack's ModuleMemberList placeholder
 * member. The Find helpers are linear searches by Number, and ModuleMemberList collects one entry
 * per module in module order.
 */
using ControlsBase;
using Eds.DeviceNet;
using Eds.DeviceNet.Collections;
using System.Collections;

namespace Eds.DeviceNet.Merge
{
	public class MergeModularEds
	{
		public MergeModularEds()
		{
		}

		/// <summary>
		/// A rack proxy is cloned and added once for each module that declares its number, and
		/// every copy receives the members of all modules, not only those of the module that
		/// triggered it.
		/// </summary>
		public LinearEds Merge(DnEds rack, DnEds[] modules)
		{
			IMessageWindow mw=CommonWindows.Instance.MessageWindow;
			LinearEds leds=new LinearEds();

			for (int m=0; m<modules.Length; m++)
			{
				DnEds module=modules[m];

				foreach (ProxiedAssemNode moduleProxiedAssem in module.AssemblySection.ProxiedAssemNodes)
				{
					ProxyAssemNode rackProxyAssem=FindProxyAssem(
						rack.AssemblySection.ProxyAssemNodes, moduleProxiedAssem.Number);

					// A module assembly with no matching rack proxy contributes nothing.
					if (rackProxyAssem==null)
                    	continue;

					// Clone the rack proxy so dubsequent merges have a clean start.
					rackProxyAssem=(ProxyAssemNode)rackProxyAssem.Clone();

					// Array positions follow the order of modules, so spliced members appear in
					// module order.
					MemberCollection[] moduleMemberList=
						ModuleMemberList(modules, rackProxyAssem.Number);

					Merge(rackProxyAssem, moduleProxiedAssem); 

					// Merge module member list.
					for (int mi=0; mi<rackProxyAssem.Members.Count; mi++)
					{
						AssemNode.Member mem=rackProxyAssem.Members[mi];

						// Only the first placeholder is expanded, and the break ends the scan. The
						// placeholder stays in place and members go right after it: [x,P,y] with
						// module lists [a,b] and [c] becomes [x,P,a,b,c,y].
						if (mem.Reference=="ModuleMemberList")
						{
							foreach (MemberCollection moduleMembers in moduleMemberList)
							{
								// A null entry marks a module without this assembly number.
								if (moduleMembers==null)
									continue;

								foreach (AssemNode.Member dstMember in moduleMembers)
									rackProxyAssem.Members.Insert(++mi, dstMember);
							}

							break;
						}
					}

					leds.ProxyAssems.Add(rackProxyAssem);
				}
			}

			return leds;
		}

		/// <summary>
		/// Returns the first parameter with the given number, or null; the other Find helpers below
		/// follow the same pattern for their own node types.
		/// </summary>
		private ParamNode FindParam(ParamNodeCollection parameters, int number)
		{
			foreach (ParamNode param in parameters)
				if (param.Number==number)
					return param;

			return null;
		}

		private ProxyParamNode FindProxyParam(ProxyParamNodeCollection parameters, int number)
		{
			foreach (ProxyParamNode param in parameters)
				if (param.Number==number)
					return param;

			return null;
		}

		private ProxiedParamNode FindProxiedParam(ProxiedParamNodeCollection parameters, int number)
		{
			foreach (ProxiedParamNode param in parameters)
				if (param.Number==number)
					return param;

			return null;
		}

		private ProxyAssemNode FindProxyAssem(ProxyAssemNodeCollection parameters, int number)
		{
			foreach (ProxyAssemNode param in parameters)
				if (param.Number==number)
					return param;

			return null;
		}

		private ProxiedAssemNode FindProxiedAssem(ProxiedAssemNodeCollection parameters, int number)
		{
			foreach (ProxiedAssemNode param in parameters)
				if (param.Number==number)
					return param;

			return null;
		}

		/// <summary>
		/// Keeps a null slot for each module without the assembly, so indexes still line up with
		/// modules.
		/// </summary>
		private MemberCollection[] ModuleMemberList(DnEds[] modules, int proxiedAssemNumber)
		{
			ArrayList moduleMemberLists=new ArrayList();

			foreach (DnEds module in modules)
			{
				ProxiedAssemNode moduleProxiedAssem=FindProxiedAssem(module.AssemblySection.ProxiedAssemNodes, proxiedAssemNumber);

				if (moduleProxiedAssem==null) 
					moduleMemberLists.Add(null);
				else
					moduleMemberLists.Add(moduleProxiedAssem.Members);
			}

			return (MemberCollection[])moduleMemberLists.ToArray(typeof(MemberCollection));
		}

		private void Merge(ProxyAssemNode proxyAssem, ProxiedAssemNode proxiedAssem)
		{
		}

		private void Merge(ProxyParamNode proxyParam, ProxiedParamNode proxiedParam)
		{
		}
	}
}
