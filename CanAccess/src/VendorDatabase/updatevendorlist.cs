/*
 * Refreshes the vendor database from a downloaded list. Update checks the setting and shows a
 * confirmation dialog. It then starts a thread that downloads from the configured address,
 * optionally through a proxy, and feeds the stream to VendorLexer. For each record token, the
 * thread parses the hex vendor ID, decodes entities in the name and department, and sets them on
 * the VendorDB entry under a lock, counting inserts and changes. Progress, totals and any
 * exception message are printed through the message window, and the response is closed in every
 * case.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using ApplicationSettings;
using ControlsBase;
using CanOpenProtocol;

namespace CanAccess.VendorDatabase
{
	public class UpdateVendorList
	{
		class UpdateThread
		{
			/// <summary>
			/// Only tokens of this type are handled as records. After one, the lexer's
			/// manufacturer, department and vendorID fields are read.
			/// </summary>
			const int RecordToken = 4;

			IMessageWindow messageWindow;
			string address = string.Empty;
			string proxy = string.Empty;

			public UpdateThread(IMessageWindow messageWindow,
			                    string address, string proxy)
			{
				this.messageWindow = messageWindow;
				this.address = address;
				this.proxy = proxy;
			}

			public void DoUpdate()
			{
                System.Net.WebResponse response = null;

				try
				{
					messageWindow.Print(RM.GetString("msg.vendorlist"), -1, -1, 
						string.Format(RM.GetString("msg.connectingTo"), address));

					System.Net.WebRequest request = 
						System.Net.WebRequest.Create(address);
					// With an empty proxy setting, the request keeps its default proxy.
					if (proxy != string.Empty)
						request.Proxy = new System.Net.WebProxy(proxy, true);

					response = request.GetResponse();
					System.IO.Stream stream = response.GetResponseStream();
					int updated = 0, inserted = 0, total = 0;
					VendorLexer lexer = new VendorLexer(stream);
					antlr.Token token;
					while ((token = lexer.nextToken()).Type != VendorLexer.EOF)
					{
						if (token.Type != RecordToken)
							continue;
						string manufacturer = deHTML(lexer.manufacturer);
						string department = deHTML(lexer.department);
						uint vendorId;
						try
						{
							// The ID is parsed as base 16, so "1A" gives 26. A malformed ID skips
							// the record without counting it in total.
							vendorId = Convert.ToUInt32(lexer.vendorID, 16);
						}
						catch (Exception)
						{
							continue;
						}
                        total++;

						CanOpenProtocol.VendorDB db = CanOpenProtocol.VendorDB.Instance;
						// The lock serialises this update with any other code that locks the same
						// database instance.
						lock (db)
						{
							VendorDB.Vendor vendor = db[vendorId];

							// An Unknown entry counts as inserted, and a known entry with a
							// different name or department counts as updated. Unchanged entries
							// count only in total.
							if (vendor.Unknown)
							{
								inserted++;
								messageWindow.Print(RM.GetString("msg.vendorlist"), -1, -1, 
									string.Format(RM.GetString("msg.insert"), manufacturer, department));
							}
							else if ((vendor.Name != manufacturer) ||
								 (vendor.Department != department))
							{
								updated++;
								messageWindow.Print(RM.GetString("msg.vendorlist"), -1, -1, 
									string.Format(RM.GetString("msg.update"), 
									vendor.Name, vendor.Department, manufacturer, department));
							}

							vendor.Name = manufacturer;
							vendor.Department = department;
						}
					}
					messageWindow.Print(RM.GetString("msg.vendorlist"), -1, -1, 
						string.Format(RM.GetString("msg.updateCompleted"), inserted, updated, total));					
				}
				catch (Exception exc)
				{
					messageWindow.Print(RM.GetString("msg.vendorlist"), -1, -1, 
						string.Format(RM.GetString("msg.updateDied"), exc.Message));
				}
                finally
                {
                    if (response != null)
                        response.Close();
                }
			}

			/// <summary>
			/// &amp;amp; is replaced after the umlaut entities, so "&amp;amp;auml;" ends up as the
			/// text "&amp;auml;" rather than an umlaut.
			/// </summary>
			string deHTML(string html)
			{
				return html.Replace("&auml;", "\x00e4")
					.Replace("&ouml;", "\x00f6")
					.Replace("&uuml;", "\x00fc")
					.Replace("&amp;", "&")
					.Replace("&szlig;", "\x00df").Trim();
			}
		}

		IMessageWindow messageWindow;
	
		public UpdateVendorList(IMessageWindow messageWindow)
		{
			this.messageWindow = messageWindow;
		}

		public void Update()
		{
			Settings settings = Settings.Instance;
			if (!settings.UpdateCIAVendorList)
				return;

			using (UpdateVendorListDlg dlg = new UpdateVendorListDlg(settings))
			{
				// A cancelled dialog skips the download entirely.
				if (dlg.ShowDialog() != DialogResult.OK)
					return;
			}

			UpdateThread thread = new UpdateThread(
				new MessageWindowInvoker(messageWindow),
				settings.CIAVendorList, settings.UseProxy ? settings.Proxy : string.Empty);

			// Update returns as soon as the thread starts. Results appear only as messages printed
			// by the worker.
			Thread tcpThread = new Thread(new ThreadStart(thread.DoUpdate));
			tcpThread.Start();
		}
	}
}
