using ApplicationSettings;
using Curve;
using BraveNex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SysaTix.LogWindow
{
    static class CurveWindowFileManager
    {
        /// <summary>
        /// Standardname für die Datei für die Channels
        /// </summary>
        public static string ChannelsFile
        {
            get { return Path.Combine(Application.UserAppDataPath, "channels.xml"); }
        }

        /// <summary>
        /// speichert die im Curvewindow angelegten Channels in die standardmäßig festgelegte Datei
        /// </summary>
        /// <param name="window">Curvewindow für das die Channels gespeichert werden sollen</param>
        public static void SaveSettings(CurveWindow window)
        {
            SaveSettings(window, ChannelsFile);
        }

        /// <summary>
        /// speichert die im Curvewindow angelegten Channels in die angegebenen Datei
        /// </summary>
        /// <param name="window">Curvewindow für das die Channels gespeichert werden sollen</param>
        /// <param name="fileName">Dateinem in die die Channels gespeichert werden sollen</param>
        public static void SaveSettings(CurveWindow window, string fileName)
        {
            try
            {
                XElement curveWindow = new XElement("CurveWindow", new XAttribute("ShownDuration", window.ShownDuration.TotalSeconds));
                int count = 0;
                foreach (CurveChannel curconchannel in window.CurveChannels)
                {
                    XElement channel = new XElement("channel", new XAttribute("Name", curconchannel.Name),
                        new XAttribute("Axis", curconchannel.Values.Axis.Name),
                        new XAttribute("COBID", curconchannel.Cobid),
                        new XAttribute("Startbit", curconchannel.Startbit),
                        new XAttribute("Length", curconchannel.Length),
                        new XAttribute("type", curconchannel.EvalCard.Identification),
                        new XAttribute("Gapspan", curconchannel.Values.Style.GapSpan.ToString()),
                        new XAttribute("Unit", curconchannel.Values.Axis.Style.Unit));
                    curveWindow.Add(channel);
                    count++;
                }

                var graph = window.GetGraph();

                // setting Xaxis to standard name in xml file if it's empty
                if (graph.AxisX != null
                    && string.IsNullOrEmpty(graph.AxisX.Name))
                {
                    // The renamed empty X axis is also kept in the live graph, not just in the
                    // file.
                    graph.AxisX.Name = RM.GetString("cw.xaxis.name");
                }


                // only save set of curve if there's a y axis configured in graph 
                if (graph.AxisY.Any())
                {
                    // saving a set of all curve names to change duplicate names in the Config of the CCurve
                    var names = new List<string>();
                    foreach (var yaxis in graph.AxisY)
                    {
                        // Appending "1" until a name is unique turns a second "Y" into "Y1" and a
                        // third into "Y11". Axis names and curve names share one set, so a curve
                        // named like an axis is renamed too.
                        while (names.Contains(yaxis.Name))
                        {
                            yaxis.Name += "1";
                        }
                        names.Add(yaxis.Name);
                    }
                    foreach (var curveData in graph.Values)
                    {
                        while (names.Contains(curveData.Name))
                        {
                            curveData.Name += "1";
                        }
                        names.Add(curveData.Name);
                    }

                    // refreshing persitance string of graph
                    // and saving it to config file here
                    graph.Persistence = true;
                    // The buffer is emptied before SaveSettings so that only the layout written by
                    // this call is stored.
                    graph.PersistenceBuffer = "";
                    graph.SaveSettings();
                    if (graph.PersistenceBuffer != null)
                    {
                        XElement config = new XElement("CurveConfig", new XAttribute("Value", graph.PersistenceBuffer));
                        curveWindow.Add(config);
                    }
                }

                curveWindow.Save(fileName);
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format(RM.GetString("mb.errorWritingFile"), fileName, e.Message), RM.GetString("mb.error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// lädt die Channels für den angegebenen Curvewindow
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static bool LoadSettings(CurveWindow window)
        {
            return LoadSettings(window, ChannelsFile);
        }

        /// <summary>
        /// läd die Channels für den angegebenen Curvewindow
        /// </summary>
        /// <param name="window"></param>
        /// <param name="fileName">der Dateiname aus dem die channel geladen werden sollen</param>
        /// <returns></returns>
        public static bool LoadSettings(CurveWindow window, string fileName)
        {
            // Channels are cleared once the file is read, so a missing or unreadable file leaves
            // the window's channels as they are and returns false.
            XDocument channelFile;
            XElement curveWindow;
            try
            {
                channelFile = XDocument.Load(fileName);
                curveWindow = channelFile.Element("CurveWindow");
                if (curveWindow == null)
                    return false;

                try
                {
                    // ShownDuration is written as TotalSeconds, a double, but read back with
                    // int.Parse, so a fractional value such as 7.5 fails to parse and the duration
                    // silently stays unchanged.
                    window.ShownDuration = new TimeSpan(0, 0, int.Parse(curveWindow.Attribute("ShownDuration").Value));
                }
                catch { }
            }
            catch
            {
                return false;
            }
            window.CurveChannels.Clear();
            var graph = window.GetGraph();

            // A file without a CurveWindow root has already returned false above, so
            // curveWindow is not null here.
            List<XElement> elements = new List<XElement>(curveWindow.Descendants("channel"));
            foreach (var xmlchannel in elements)
            {
                string name = xmlchannel.Attribute("Name").Value;
                if (!string.IsNullOrEmpty(name))
                {
                    try
                    {
                        // Channels naming the same axis share one axis object, because setAxis
                        // reuses the axis of an already added channel.
                        CurveChannel channel = new CurveChannel(name, 0, setAxis(window, xmlchannel.Attribute("Axis").Value));

                        channel.Cobid = int.Parse(xmlchannel.Attribute("COBID").Value);
                        channel.Startbit = int.Parse(xmlchannel.Attribute("Startbit").Value);
                        channel.Length = int.Parse(xmlchannel.Attribute("Length").Value);
                        // The card list is reloaded from disk for every channel; a card saved
                        // between two loads would be seen by the later channels only.
                        List<EvaluationCard> evalCards = EvaluationCard.LoadList();
                        // Cards are matched by Identification, and the edited file is searched
                        // before the standard file, so a user card that shares an identification
                        // with a standard card wins.
                        channel.EvalCard = evalCards.Find(ec => ec.Identification == xmlchannel.Attribute("type").Value);
                        channel.Values.Style.GapSpan = TimeSpan.Parse(xmlchannel.Attribute("Gapspan").Value);
                        channel.Values.Axis.Style.Unit = xmlchannel.Attribute("Unit").Value;
                        // Each loaded channel starts with a single null data entry.
                        channel.Data.Add(null);
                        window.CurveChannels.Add(channel);
                        window.UpdateCurve();
                    }
                    catch
                    {
                        // A channel with a missing or unparsable attribute is skipped, but
                        // channels added before it stay loaded.
                        continue;
                    }
                }
            }

            // Find persisting data of curve and refresh CCurve
            var persistence = new List<XElement>(curveWindow.Descendants("CurveConfig"));
            var persistenceValue = persistence.Attributes("Value").FirstOrDefault();
            if (persistenceValue != null)
            {
                // Persistence is switched off and on around the buffer assignment so that the
                // graph takes up the stored layout; the order matters.
                graph.Persistence = false;
                graph.PersistenceBuffer = persistenceValue.Value;
                graph.Persistence = true;
            }

            return true;
        }

        /// <summary>
        /// richtet eine Achse an die entsprechende Position in der Chart ein
        /// </summary>
        /// <param name="window">Curvewindow mit den Achsen (CurveChannels)</param>
        /// <param name="name">Name der Achse</param>
        /// <returns>eingerichtete Achse</returns>
        private static Curve.CCAxis setAxis(CurveWindow window, string name)
        {
            // Returns the first channel axis whose name matches, otherwise a new axis. Only
            // channels already added are searched, so file order decides which axis is shared.
            foreach (CurveChannel channel in window.CurveChannels)
            {
                if (channel.Values.Axis.Name == name)
                    return channel.Values.Axis;
            }
            return new Curve.CCAxis(name);
        }
    }
}
