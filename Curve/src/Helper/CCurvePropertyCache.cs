using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using CurveData;
using System.Runtime.CompilerServices;
using CurveData.Helper;

namespace Curve.Helper 
{
  /// <summary>
  /// Stores one curve's display settings in one XML file named after the curve. Write leaves out
  /// every attribute whose value equals its default, and Read falls back to a default for every
  /// missing attribute, so each default on the write side must match its read side.
  /// </summary>
  public class CCurvePropertyCache : IDisposable 
  {
    protected CCurveData    curve;                      // vom Client !gesetzt und Besitz!
    protected XmlWriter     writer;
    protected XmlReader     reader;
    private   string        messages;

    // Vereinbarung aller XmlNames
    //
    const string xmlCurve       = "Curve";              // name der oberesten Ebene
    const string xmlName        = "Name";               // Name der Kurve (identifikation für nachfolgende Knoten)

    // Vereinbarung der Cache-spezifischen Eigenschaften
    const string xmlAutoUpd     = "AutoUpdateData";    // Echtzeitschalter an/aus
    const string xmlSplitPos    = "SplitterPosition"; // Position des Splitters

    // Vereinbarung für die Achseneigenschaften
    const string xmlAxis        = "Axis";                       // ein Knoten für eine Achse
    const string xmlAxName      = "Name";                       // der Name der Achse (immer vorhanden)
    const string xmlAxDir       = "Horizontal";                 // Richtung der Z-Achse, wenn false (= default) ist es die Y-Richtung 
    const string xmlAxUnit      = "Unit";                       // die Einheit für die Achse als Text
    const string xmlAxMode      = "Mode";                       // die Darstellungsart
    const string xmlLabelRotationAngle   = "LabelRotationAngle";           // Rotation der Achsenwerte
    const string xmlAxScale     = "Scaling";                    // gibt an, ob min/max manuell gesetzt werden können
    const string xmlAxScaleMin  = "MinScale";                   // ist der untere Auskratzrand ( leer = automatisch)
    const string xmlAxScaleMax  = "MaxScale";                   // ist der obere Auskratzrand ( leer = automatisch)
    const string xmlAxHiLimit   = "HiLimit";                    // Format für das Anzeigen der Hi-Limits in der Legende
    const string xmlAxLoLimit   = "LoLimit";                    // Format für das Anzeigen der Lo-Limits in der Legende
    const string xmlShowBarText = "ShowBarText";                // -> in CurveProperty
    const string xmlBarTransparent  = "BarTransparent";         // -> in CurveProperty
    const string xmlShowValues  = "ShowValues";                 // -> in CurveProperty
    const string xmlUseCurveColour = "UseCurveColour";          // -> in CurveProperty
    const string xmlAutoSelect  = "AutoSelect";                 // -> in CurveProperty
    const string xmlShowUnits   = "ShowUnits";                  // -> in CurveProperty
    const string xmlDrawVertical   = "DrawVertical";            // -> in CurveProperty 0 = keine Drehung, 1 um 90°, 2 um 180°, 3 um 270°
    const string xmlBarCumulative   = "BarCummulative";         // -> in CurveProperty
    const string xmlBarSideBySide = "BarSideBySide";            // -> in CurveProperty
    const string xmlAxGrid      = "Grid";                       // ist false ein einfacher Balken wird gezeichnet. ist true ein Balken wir in der achsen-
                                                                // farbe für die aktuelle skala gemalt und alle weiteren innerhalb des balkens mit dem
                                                                // letzten schritt. dann darüber die überschreitungswerte in der entsprechenden
                                                                // überschreitenden farbe
    const string xmlAxHiColour  = "HiColour";                   // Farbe für die Hi-Limits
    const string xmlAxLoColour  = "LoColour";                   // Farbe für die Lo-Limits

    /* Hi und lo limits sind über die min/max-Werte einzustellen */

    // Vereinbarung für die Wert-Eigenschaften
    const string xmlValues      = "Values";                     // es folgen die Eigenschaften für die Kurve
    const string xmlValName     = "Name";                       //   Name der Werten-Quelle (Sample)
    const string xmlValNameDisplay = "DisplayName";             // auszugebener Name für die Anzeige
    const string xmlValVisible  = "Visible";                    // Werte bei der Anzeige einbeziehen/weglasssen
    const string xmlMovingAverage = "MovingAverage";            // gleitender Mittelwert
    const string xmlStyle       = "Style";
    const string xmlDot         = "Dot";                        // DotStyle: 0 - 4
    const string xmlDiameter    = "Diameter";                   //   Diameter ist der Durchmesser des 'dot'
    const string xmlColour      = "Colour";                     //   RGBA-Color-String (Format: Color [Red=00, Green=00, Blue=00, Alpha=00]
    const string xmlDotColour   = "DotColour";                  //   RGBA-Color-String (Format: Color [Red=00, Green=00, Blue=00, Alpha=00]
    const string xmlDCSet       = "DotColourSet";               //   RGBA-Color-String (Format: Color [Red=00, Green=00, Blue=00, Alpha=00]
    const string xmlLine        = "Line";                       // LineStyle: 0 - 4
    const string xmlWidth       = "Width";                      //   Breite für die Pen in der Zeichnung
    const string xmlGap         = "Gap";                        //   Lücke ab der immer auf NaN gesetzt wird

    /// <summary>
    /// Static, so while any instance is reading, a Write from any instance returns without touching
    /// its file.
    /// </summary>
    static private bool isReading = false;

    public CCurvePropertyCache(CCurveData curve) {
      this.curve = curve;
    }

    /* use this constructor for a new reference to an existing instance (re-use)
     */
    protected CCurvePropertyCache(CCurveData curve, CCurvePropertyCache other) : this(curve) {
      // Shares the other instance's open writer and reader. While that writer is set, Write on
      // either instance returns immediately.
      writer    = other.writer;
      reader    = other.reader;
    }

    private string Name {
      get {
        return GetName();
      }
    }

    protected virtual string GetName() {
      if (curve != null) {
        // benenne das file nach der Kurve
        // der Pfad ist im UserAppDataPath
        string  n       = curve.Name;
        string  dir;

        if (curve.UseStandardUserPath) {
          dir = Application.UserAppDataPath;
        } else {
          // Pfad sollte zugreifbar sein, schreibt aber in einen anderen Pfad
          dir = Application.ExecutablePath;
          // cut file name
          dir = Path.GetDirectoryName(dir);
          dir = Path.Combine(dir, "CurveCache");
          if (!Directory.Exists(dir)) {
            Directory.CreateDirectory(dir);
          }
        }

        // ChangeExtension replaces any extension in the curve name. For example, "Temp" and
        // "Temp.dat" both give "<dir>\Temp.XML", so those two curves share one file.
        return Path.ChangeExtension(Path.Combine(dir, n), ".XML");

      } else {
        return null;
      }
    }

    public virtual void Delete() {
      try { 
        string n = Name;
        if (File.Exists(n)) {
          File.Delete(n);
        }
      } catch (Exception exp) {
        // Errors go to the user in a message box and are never thrown to the caller.
        MessageBox.Show(exp.Message);
      }
    }

    public void Write() {
      if (!curve.Valid) {
        return;
      }

      if (isReading) {                          // wirs gerade während Lesen gecallt? -> blockieren
        return;
      }

      // A writer that is already set means a write is running or the writer is shared. Returning
      // here keeps two documents from being mixed into one file.
      if (writer != null) {                     // schon ein writer vorhanden? -> blockieren
        return;
      }

      try {
        OpenWriter();

        writer.WriteStartDocument();

        // Curve
        writer.WriteStartElement(xmlCurve);
          WriteAttributeString(xmlName, curve.Name);
          WriteAttributeString(xmlAutoUpd, curve.RealTimeEnabled, false);
          // These defaults (false, 100, 200, true, 0) must match the ones Read uses for the same
          // attributes.
          WriteAttributeString(xmlSplitPos, curve.Curve.SplitterPosition, 100);
          WriteAttributeString("LegendItemsWidth", curve.LegendItemsWidth, 200);
          WriteAttributeString("LegendShow", curve.Curve.ShowLegend, true);
          WriteAttributeString("LegendMargin", curve.Curve.LegendMargin, 0);

          // The X axis comes first, then every Y axis. Each <Axis> element holds the <Values>
          // elements of its own series.
          Write(curve.AxisX, curve.Values);

          // alle AxisY schreiben 
          foreach (CCAxis axis in curve.AxisY) {
            Write(axis, curve.Values);
          }

          // now write additional (special) data
          // will be *executed* as a callback
          curve.Curve.WriteAdditionalData(this);

        writer.WriteEndElement();               // Curve
        writer.WriteEndDocument();                                  

      } finally {
        // The writer is always reset to null here, even when writing throws. Otherwise a failed
        // write would block every later Write.
        CloseWriter();
      }
    }

    /// <summary>
    /// A null value, or one equal to the default, writes no attribute. For example, Visible = true
    /// never appears in the file.
    /// </summary>
    protected void WriteAttributeString(string name, string value, string defValue = "") {
      if ((value != null) && (value != defValue)) {
        writer.WriteAttributeString(name, value);
      }
    }

    private void WriteAttributeString(string name, bool value, bool defValue = false) {
      if (value != defValue) {
        writer.WriteAttributeString(name, value.ToString());
      }
    }

    private void WriteAttributeString(string name, int value, int defValue = 0) {
      if (value != defValue) {
        writer.WriteAttributeString(name, value.ToString());
      }
    }

    /// <summary>
    /// The float is compared exactly and written with the current culture. GetFloat parses it with
    /// the current culture too.
    /// </summary>
    private void WriteAttributeString(string name, float value, float defValue = 0) {
      if (value != defValue) {
        writer.WriteAttributeString(name, value.ToString());
      }
    }

    private void WriteAttributeString(string name, double? value) {
      if (value != null) {
        writer.WriteAttributeString(name, value.ToString());
      }
    }

    /// <summary>
    /// GetColour accepts only text that starts with "Color" and has a bracketed part, so
    /// CColor.ToString must produce that form.
    /// </summary>
    private void WriteAttributeString(string name, CColor value, CColor defValue) {
      if (value != defValue) {
        writer.WriteAttributeString(name, value.ToString());
      }
    }

    protected virtual void CloseWriter() {
      if (writer != null) {
        writer.Close();
        writer = null;
      }
    }

    private void CloseReader() {
      if (reader != null) {
        reader.Close();
        reader = null;
      }
    }

    private void Write(CCAxis a, CCValues.Collection values) {
      if (a == null)
        return;

      writer.WriteStartElement(xmlAxis);
        WriteAttributeString(xmlAxName, a.Name);
        WriteAttributeString(xmlAxDir, a.Horizontal, false);
        WriteAttributeString(xmlAxUnit, a.Style.Unit);
        // Enums are stored by member name. Renaming a member makes Enum.Parse throw on older
        // files, and that ends the whole Read.
        WriteAttributeString(xmlAxMode, a.Style.Mode.ToString(), DisplayMode.None.ToString());
        WriteAttributeString(xmlLabelRotationAngle, a.Style.LabelRotationAngle, 0);
        WriteAttributeString(xmlAxGrid, a.Style.Grid, false);
        WriteAttributeString(xmlAxScale, a.Style.ScaleManual, false);
        WriteAttributeString(xmlAxScaleMin, a.Style.MinValueManual);
        WriteAttributeString(xmlAxScaleMax, a.Style.MaxValueManual);

        foreach (CCValues v in values) {
          // Datenreihe 'v' schreibe genau dann, wenn sie zur Achse 'a' gehört
          if ((v.Axis == a) && (!v.Cumulation)) {
            Write(v);
          }
        }
      writer.WriteEndElement();
    }

    private void Write(CCValues values) {
      writer.WriteStartElement(xmlValues);
        WriteAttributeString(xmlValName, values.Name);      
        WriteAttributeString(xmlValNameDisplay, values.DisplayName);
        WriteAttributeString(xmlValVisible, values.Visible, true);
        WriteAttributeString(xmlMovingAverage, values.ShowMovingAverage);

        Write(values.Style);

      writer.WriteEndElement();
    }

    private void Write(CCurveProperty style) {
      writer.WriteStartElement(xmlStyle);
        WriteAttributeString(xmlDot, style.Dot.ToString(), DotStyle.None.ToString());
        WriteAttributeString(xmlDiameter, style.Diameter, 0);
        WriteAttributeString(xmlDotColour, style.DotColour, CColor.Black);
        WriteAttributeString(xmlDCSet, style.DotColourSet, true);
        WriteAttributeString(xmlColour, style.Colour, CColor.Black);
        WriteAttributeString(xmlLine, style.Line.ToString(), LineStyle.Linear.ToString());
        WriteAttributeString(xmlWidth, style.LineWidth, 1);
        WriteAttributeString(xmlAxHiColour, style.HiLimitColour, CColor.Red);
        WriteAttributeString(xmlAxLoColour, style.LoLimitColour, CColor.Green);
        if (style.HiLimit != null)
          WriteAttributeString(xmlAxHiLimit, style.HiLimit.Format);
        if (style.LoLimit != null)
          WriteAttributeString(xmlAxLoLimit, style.LoLimit.Format);
        WriteAttributeString(xmlShowBarText, style.ShowBarText, false);
        WriteAttributeString(xmlBarTransparent, style.Transparent, 255);
        WriteAttributeString(xmlShowValues, style.ShowValues, false);
        WriteAttributeString(xmlUseCurveColour, style.UseCurveColorForValues, false);
        WriteAttributeString(xmlAutoSelect, style.AutoSelect, false);
        WriteAttributeString(xmlShowUnits, style.ShowUnits, false);
        // The orientation is stored as its integer value (0 to 3, see xmlDrawVertical).
        WriteAttributeString(xmlDrawVertical, (int)style.DrawOrient, 0);
        WriteAttributeString(xmlBarCumulative, style.BarCumulative, false);
        WriteAttributeString(xmlBarSideBySide, style.BarSideBySide, false);
      writer.WriteEndElement();
    }

    protected virtual void OpenWriter() {
      string n = Name;
      
      // Name is taken first because GetName may create the CurveCache directory.
      writer = null;                              // write überschreibt alle Daten im File

      string invalid = string.Empty;
      // Names are checked before the old file is deleted. Duplicate names throw and leave the
      // existing file as it is.
      if (!NamesUnique(ref invalid)) {
        throw new CCInvalidArgumentException("'" + invalid + "': die Namen der Achsen müssen eindeutig sein!");
      }

      // The new file then holds only the data from this write.
      if (File.Exists(n)) {
        // probiere die Datei zu löschen bevor wir hier mit new Sachen durcheinanderbringen
        File.Delete(n);
      } 
      writer = new XmlTextWriter(n, System.Text.Encoding.UTF8);
    }

    protected virtual bool OpenReader() {
      reader              = null;

      string n           = Name;
      // A missing file is not an error. Read then returns and keeps the current settings.
      if (!File.Exists(n)) {
        return false;
      }

      reader              = new XmlTextReader(n);
      return true;
    }

    /// <summary>
    /// Only the Y axes and their series are checked. The X axis is not part of the check.
    /// </summary>
    public bool NamesUnique(ref string invalid) {
      // prüfe die Eindeutigkeit aller Achsen- und Datenreihen-Namen
      if (!AxisNamesUnique(curve.AxisY, ref invalid)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Checks every pair of axes and returns the first duplicate name through invalid.
    /// </summary>
    private bool AxisNamesUnique(CCAxis.Collection aAxis, ref string invalid) {
      for (int i = 0; i < aAxis.Length; ++i) {
        CCAxis axis = aAxis[i];
        string axisName = axis.Name;

        // ist der Name dieser Achse einzigartig?
        for (int j = i+1; j < aAxis.Length; ++j) {
          if (axisName == aAxis[j].Name) {
            invalid = axisName;
            return false;
          }
        }

        // sind die Namen der Datenreihen dieser Achse einzigartig?
        if (!CurveNamesUnique(axis, ref invalid)) {
          return false;
        }
      }
      return true;
    }

    private bool CurveNamesUnique(CCAxis axis, ref string invalid) {
      // A pair counts as a duplicate when the later series (index j) is on this axis and has the
      // same name as the earlier one.
      for (int i = 0; i < curve.Values.Length; ++i) {
        string valuesName = curve.Values[i].Name;

        for (int j = i+1; j < curve.Values.Length; ++j) {
          if ((curve.Values[j].Axis == axis) && (curve.Values[j].Name == valuesName)) {
            invalid = valuesName;
            return false;
          }
        }
      }
      return true;
    }

    public void Read(bool showErrorsAsMessageBox) {
      try {
        // Set before anything that can throw. The finally block always clears it again.
        isReading = true;

        string invalid = string.Empty;
        // Axes and series are found by name below, so duplicate names would make the match
        // ambiguous.
        if (!NamesUnique(ref invalid)) {
          throw new CCInvalidArgumentException("'" + invalid + "': die Namen der Achsen müssen eindeutig sein!");
        }

        if (!OpenReader()) {
          return;
        }

        // Collects notes about axes that are in the file but no longer on the curve. Those axes
        // are skipped, not treated as errors.
        messages = string.Empty;
        reader.MoveToContent();

        // anders als im Buch wollen wir fortschreitend eine Fehlermeldung dhzw. Validierung der Strings erreichen
        if (!reader.IsStartElement(xmlCurve)) {
          throw new Exception(string.Format("Knoten heißt {0} anstatt {1}", reader.Name, xmlCurve));
        }

        string name = reader.GetAttribute(xmlName);
        if (string.IsNullOrEmpty(name)) {
          throw new Exception("Kurvenname fehlt");
        }

        // The file must belong to this curve. A different name ends the Read before any setting is
        // applied.
        if (name != curve.Name) {
          throw new Exception(string.Format("Name des Kurven-Objekts ist {0} statt {1}", name.ToString(), curve.Name));
        }

        // Eigenschaften lesen
        curve.RealTimeEnabled                                = GetBool   (xmlAutoUpd, false);
        // Kept in a local and assigned only after all axes are read.
        int splitterPosition				                 = GetInt    (xmlSplitPos, 100);
        curve.LegendItemsWidth                               = GetInt    ("LegendItemsWidth", 200);
        curve.Curve.ShowLegend                               = GetBool   ("LegendShow", true);
        curve.Curve.LegendMargin                             = GetInt    ("LegendMargin", 0);

        reader.ReadStartElement(xmlCurve);              // <Curve>

        while (reader.IsStartElement(xmlAxis)) {        // <Axis>
          name = reader.GetAttribute(xmlAxName);
          if (string.IsNullOrEmpty(name)) {
            throw new Exception(string.Format("Erwarte einen Achsen-Namen statt <leer>"));
          }

          // If Horizontal is true, the element always maps to the X axis, whatever its name.
          // Otherwise the Y axis is looked up by name.
          CCAxis axis = GetBool(xmlAxDir, false) ? curve.AxisX : curve.AxisY[name];
          if (axis == null) {
            messages += string.Format("Die Achse {0} ist nicht (mehr) vorhanden, oder die Ausrichtung wurde geändert\n", name);
            // ReadInnerXml on an element moves past its end tag, so the whole unknown axis with
            // its series is skipped.
            reader.ReadInnerXml();                      // ignoriere das gesamte Achsen-XML-Datenteil
          } else {
            CAxisProperty ap = axis.Style;
            try {
              // Batches the property changes. The finally block makes sure EndUpdate runs even
              // when parsing an attribute throws.
              ap.BeginUpdate();
              ap.Unit = GetString(xmlAxUnit, null);
              ap.Grid = GetBool(xmlAxGrid, false);
              ap.Mode = (DisplayMode)GetEnum(xmlAxMode, typeof(DisplayMode), DisplayMode.None);
              ap.LabelRotationAngle = GetFloat(xmlLabelRotationAngle, 0.0f);
              ap.ScaleManual = GetBool(xmlAxScale, false);
              ap.MinValueManual = GetString(xmlAxScaleMin, string.Empty);
              ap.MaxValueManual = GetString(xmlAxScaleMax, string.Empty);
            } finally {
              ap.EndUpdate();
            }
            // Rescaled after EndUpdate, so the scale uses the manual min/max that was just read.
            axis.Scale.ReScale();

            // An axis without series is written as an empty element. ReadStartElement then moves
            // past it, and no </Axis> follows.
            reader.ReadStartElement(xmlAxis);

            // jetzt sollten die Kurven (MultiValue) dieser Achse ankommen 
            Read(axis);                                 // </Axis>
          }
        }

        curve.Curve.SplitterPosition = splitterPosition;

        // if the XmlNodeType.EndElement is still there from reading all axes, then read it here.
        // this is a preparartion for a functional approach.
        if (reader.NodeType == XmlNodeType.EndElement) {
          reader.ReadEndElement();
        }

        // now read additional (special) data
        // will be *executed* as a callback
        curve.Curve.ReadAdditionalData(this);
      }
      catch (Exception exp) {
        // Every error is caught. Settings applied before the failure stay in place. With the flag
        // false, the failure is not reported at all.
        if (showErrorsAsMessageBox) {
          MessageBox.Show(string.Format("Die Eigenschaften der Kurve {0} konnten nicht aus dem File {1} gelesen werden!\n", curve.Name, Name) + exp.Message);
        }
      }
      finally {
        isReading = false;

        if (reader != null) {
          reader.Close();
        }
      }
    }

    private void Read(CCAxis axis) {
      while (reader.IsStartElement(xmlValues)) {        // <Values>
        bool    found       = false;

        // A series is matched by both name and axis. A missing Name attribute matches only a
        // series with an empty name.
        string  vname       = GetString(xmlValName, string.Empty);
        foreach (CCValues v in curve.Values) {
          // Zuordnung der Werte zu Kurve
          if ((v.Axis == axis) && (v.Name == vname)) {
            v.DisplayName         = GetString(xmlValNameDisplay, string.Empty);
            v.Visible             = GetBool(xmlValVisible, true);
            v.ShowMovingAverage   = GetInt(xmlMovingAverage, 0);

            reader.ReadStartElement(xmlValues);         // <Values>

            // Style ist optional
            Read(v.Style);                              // <Style> 

            found = true;
            break;
          }
        }
        // moving average
        if (!found && CCurveData.IsMovingAverage(vname)) {
          int     lastHyphen  = vname.LastIndexOf('-');             // searching the duration
          // A hyphen at index 0 gives an empty base name.
          string  valueName   = (lastHyphen > 0) ? vname.Substring(0, lastHyphen) : string.Empty;

          foreach (CCValues v in curve.Values) {
            // Zuordnung der Werte zu Kurve
            if ((v.Axis == axis) && (v.Name == valueName)) {
              int ma = GetInt(xmlMovingAverage, 0);
              curve.AddMovingAverage(v, ma, vname.Substring(lastHyphen));
              found = true;
              break;
            }
          }
        }
        if (!found) {
          // Skips the whole <Values> element of a series the curve no longer has.
          reader.ReadInnerXml();                        // bisschen tricky: die Values sind nicht Teil der Kurve, also überspringen
        }
      }   // while ist beendet, weil vermutlich das </Axis>-Element ansteht.

      // if the XmlNodeType.EndElement is still there from reading all values, then read it here.
      // this is a preparartion for a functional approach.
      if (reader.NodeType == XmlNodeType.EndElement) {
        reader.ReadEndElement();
      }
    }

    private void Read(CCurveProperty style) {
      // Style is optional. Without it, the series style is left unchanged.
      if (reader.IsStartElement(xmlStyle)) {        // <Style>
        style.Dot           = (DotStyle)GetEnum(xmlDot, typeof(DotStyle), DotStyle.None);
        style.Diameter      = GetInt(xmlDiameter, 1);
        style.Colour        = GetColour(xmlColour, CColor.Black);
        style.DotColour     = GetColour(xmlDotColour, CColor.Black);
        style.DotColourSet  = GetBool(xmlDCSet, true);
        style.Line          = (LineStyle)GetEnum(xmlLine, typeof(LineStyle), LineStyle.Linear);
        style.LineWidth     = GetInt(xmlWidth, 1);
        style.HiLimitColour = GetColour(xmlAxHiColour,CColor.Red);
        style.LoLimitColour = GetColour(xmlAxLoColour,CColor.Green);
        // A limit format is applied only when its attribute is present.
        string value = reader.GetAttribute(xmlAxHiLimit);
        if (value != null)
          style.HiLimit.Format = value;
        value = reader.GetAttribute(xmlAxLoLimit);
        if (value != null)
          style.LoLimit.Format = value;
        style.Transparent=GetInt(xmlBarTransparent,255);
        style.ShowBarText=GetBool(xmlShowBarText,false);
        style.ShowValues=GetBool(xmlShowValues,false);
        style.UseCurveColorForValues=GetBool(xmlUseCurveColour,false);
        style.AutoSelect=GetBool(xmlAutoSelect,false);
        style.ShowUnits=GetBool(xmlShowUnits,false);
        style.DrawOrient = (TOrientation)GetInt(xmlDrawVertical, 0);
        style.BarSideBySide = GetBool(xmlBarSideBySide, false);
        style.BarCumulative = GetBool(xmlBarCumulative, false);

        // Write creates Style with attributes only, so it is an empty element. ReadStartElement
        // moves past all of it, and the ReadEndElement that follows then consumes the enclosing
        // </Values>.
        reader.ReadStartElement(xmlStyle);      // <Style>
        reader.ReadEndElement();                // </Style> 
      }
    }

    public void Read(System.Xml.XmlReader reader, CCurveProperty style) {
      // The reader passed in replaces the field and stays in it after the call.
      this.reader = reader;
      Read(style);
    }

    /// <summary>
    /// A missing attribute gives the default. A value that cannot be parsed throws with the
    /// attribute name and ends Read. bool.Parse accepts "True" and "False" in any case.
    /// </summary>
    private bool GetBool(string name, bool defaultValue) {
      object val = reader.GetAttribute(name);
      if (val != null) {
        try {
          defaultValue = bool.Parse((val as string));
        }
        catch (Exception exp) {
          throw new Exception(string.Format("Erwarte einen boolschen Wert für {0} statt {1}", name, val.ToString()), exp);
        }
      }
      return defaultValue;
    }

    private float GetFloat(string name, float defaultValue) {
      object val = reader.GetAttribute(name);
      if (val != null) {
        try {
          defaultValue = float.Parse((val as string));
        }
        catch (Exception exp) {
          throw new Exception(string.Format("Erwarte einen Gleitkommazahl für {0} statt {1}", name, val.ToString()), exp);
        }
      }
      return defaultValue;
    }

    /// <summary>
    /// An attribute that is present but empty returns "", not the default.
    /// </summary>
    private string GetString(string name, string defaultValue) {
      object val = reader.GetAttribute(name);
      if (val != null) {
        defaultValue = val as string;
      }
      return defaultValue;
    }

    /// <summary>
    /// Enum.Parse is case-sensitive. It accepts a member name or a number.
    /// </summary>
    private Enum GetEnum(string name, Type type, Enum defaultValue) {
      object val = reader.GetAttribute(name);
      if (val != null) {
        try {
          defaultValue = (Enum)Enum.Parse(type ,val as string);
        }
        catch (Exception exp) {
          throw new Exception(string.Format("Erwarte einen Enum-Wert für {0} statt {1}", name, val.ToString()), exp);
        }
      }
      return defaultValue;
    }

    /// <summary>
    /// A missing or empty attribute gives the default.
    /// </summary>
    private CColor GetColour(string name, CColor defaultValue) {
      Color      col;

      if (!GetColour(reader.GetAttribute(name), out col)) {
        return defaultValue;
      }

      return CurveData.Forms.Converter.Color.Convert(col);
    }

    /// <summary>
    /// Accepts "Color [Blue]", passed to Color.FromName, or key-value form. For example, "Color
    /// [A=255, R=10, G=20, B=30]" becomes "A=255,R=10,G=20,B=30,". Each number is taken by the
    /// letter before its '=', so the order of the pairs does not matter. A missing component stays
    /// 0.
    /// </summary>
    private bool GetColour(string color, out Color defaultValue) {
      bool result           = false;

      defaultValue          = Color.Black;
      if (!string.IsNullOrEmpty(color)) {
        try {
          if (color.StartsWith("Color")) {  // color smells like Color [Black]
            // internal serialization

            int  p1  = color.IndexOf('[');
            int  p2  = color.IndexOf(']');

            if ((p1 > 0) && (p1 < p2)) {
              color = color.Substring(p1+1, p2-p1-1);   // cut brackets 
              if (color.IndexOf('=') == -1) {           // no key-value pair...
                defaultValue  = Color.FromName(color);
                result        = true;                     // ... but a colour identifier (e.g. Blue)
              } else {
                // seems we have to deserialize a value type with its constituents

                int  s   = 0;

                // remove all " " for simplification
                color.Replace('\t', ' ');
                while ((s = color.IndexOf(' ', s)) != -1) {
                  color = color.Remove(s, 1);
                }
                // The trailing comma means the last value also ends at a comma.
                color += ",";       // very tricky to avoid another loop body


                char[]    ident   = new char[] { 'A', 'R', 'G', 'B' };
                int[]     value   = new int[4];

                // note: the string .ToCharArray() does NOT work with char.GetUnicodeCategory c => .Separator
                // for instance (tab), safe implementation with ' ' only

                int       ex       = 0;
                for (int i = 0; i < 4; ++i) {
                  ex = color.IndexOf('=', ex);
                  // Below 1 means no further '=' with a key before it. The remaining components
                  // stay 0.
                  if (ex < 1) {
                  break;
                  }
                  char  lv = color[ex-1];
                  // is it any a valid identifier? (A/R/G/B)
                  for (int j = 0; j < 4; ++j) {
                    if (ident[j] == lv) {
                      p1 = color.IndexOf(',', ex);
                      if (p1 <= ex) {
                        // malformatted (normally impossible due to tricky solution below)
                        break;
                      }

                      value[j] = int.Parse(color.Substring(ex+1, p1-ex-1));
                      // do not remove yet, ',' is only separator, do not disturb key-value pairs

                      break;
                    }
                  }

                  // Moves past the current '=' so the next search finds the next pair.
                  ex += 1;    // simply suppress finding the '=' again.
                }

                defaultValue  = Color.FromArgb(value[0], value[1], value[2], value[3]);
                result        = true;

              }
            } else {
              throw new CCInvalidArgumentException(string.Format("Falsches Format für Farb-String '{0}'", color));
            }
          } else {
            throw new CCInvalidArgumentException(string.Format("Nicht unterstütztes Format für Farb-String '{0}'", color));
          }
        }
        catch (Exception exp) {
          // Every failure, including the format errors above, is wrapped with the text of the
          // colour.
          throw new Exception(string.Format("Erwarte einen Color-Wert statt {0}", color.ToString()), exp);
        }
      }

      return result;
    }

    private int GetInt(string name, int defaultValue) {
      object val = reader.GetAttribute(name);
      if (val != null) {
        try {
          defaultValue = int.Parse((val as string));
        }
        catch (Exception exp) {
          throw new Exception(string.Format("Erwarte einen Integer-Wert für {0} statt {1}", name, val.ToString()), exp);
        }
      }
      return defaultValue;
    }

    private double GetDoubleAttribute(string name, double defaultValue) {
      object val = reader.GetAttribute(name);
      if (val != null) {
        try {
          defaultValue = double.Parse(val as string);
        }
        catch (Exception exp) {
          throw new Exception(string.Format("Erwarte einen double-Wert für {0} statt {1}", name, val.ToString()), exp);
        }
      }
      return defaultValue;
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);      // http://msdn.microsoft.com/de-de/library/b1yfkh5e(v=vs.80).aspx
    }

    /// <summary>
    /// Closes the writer and the reader. This class has no finalizer, so nothing is released when
    /// disposing is false.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        CloseWriter();
        CloseReader();
      }
    }
  }

}
