/*
 * Renders the NVelocity template htmldoc.vm into the given file, with the object directory wrapped
 * as VelocityObjectDirectory, the Codb and a VelocityUtility in the context. A missing template, a
 * syntax error or any other failure is printed to the message window instead of being thrown.
 */
using ControlsBase;
using Eds;
using Eds.CODB;
using Eds.ObjDir;
using NVelocity;
using NVelocity.App;
using NVelocity.Exception;
using System;
using System.IO;
using System.Windows.Forms;

namespace SysaTix.ObjDir.HTMLdocWriter
{
	public class HTMLdocWriter
	{
		private IMessageWindow messageWindow = null;

		public HTMLdocWriter(IMessageWindow messageWindow)
		{
			this.messageWindow = messageWindow;
		}

		public void Write(string filename, ObjectDirectory objectDirectory, Codb codb)
		{
			string templateName = "htmldoc.vm";

			// Makes the relative template name resolve from the application's base directory; this
			// changes the current directory of the whole process.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

			VelocityEngine ve = new VelocityEngine();
			ve.Init();

			VelocityContext vc = new VelocityContext();
			vc.Put("ObjectDirectory", new global::SysaTix.ObjDir.HeaderWriter.VelocityObjectDirectory(objectDirectory));
			vc.Put("Codb", codb);
			vc.Put("Utility", new VelocityUtility());

			NVelocity.Template template = null;
			try
			{
				template = ve.GetTemplate(templateName);
				if (template != null)
				{
					// Opened only after the template has loaded, so a missing or unparsable
					// template leaves no output file.
					using (StreamWriter writer = new StreamWriter(filename))
					{
						template.Merge(vc, writer);
					}
				}
			}
			catch (ResourceNotFoundException)
			{
				messageWindow.Print(templateName, -1, -1, string.Format(RM.GetString("msg.noTemplate"), templateName));
			}
			catch (ParseErrorException e)
			{
				messageWindow.Print(templateName, -1, -1, RM.GetString("msg.syntaxerror") + e);
			}
			catch (Exception e)
			{
				messageWindow.Print("", -1, -1, e.Message);
			}
		}
	}
}
