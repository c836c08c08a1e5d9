using ControlsBase;
using Curve;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace SysaTix.LogWindow
{
	/// <summary>
	/// Klasse, die einen Kanal in der Quellenauswahl darstellt.
	/// </summary>
	public class CurveChannel : ListViewItem, IHaveProperties
	{
		#region Felder

		/// <summary>
		/// COB-ID
		/// </summary>
		public int Cobid;
		/// <summary>
		/// Startbit
		/// </summary>
		public int Startbit;
		/// <summary>
		/// Länge
		/// </summary>
		public int Length;
		/// <summary>
		/// Abtastwerte
		/// </summary>
		public List<long?> Data;
		/// <summary>
		/// Curve zum Zeichnen
		/// </summary>
		public CCValues Values;
		/// <summary>
		/// Der name des Kanals
		/// </summary>
		public string Name
		{
			get
			{
				return Values.Name;
			}
			set
			{
				Values.Name = value;
			}
		}
		/// <summary>
		/// Curvenmetada-Typ
		/// </summary>
		private EvaluationCard evalCard;
		#endregion

		#region Eigenschaften
		public EvaluationCard EvalCard
		{
			get
			{
				return evalCard;
			}
			set
			{
				evalCard = value;
				Values.Axis.Style.Unit = evalCard.Unit;
			}
		}
		#endregion

		#region Konstruktoren
		/// <summary>
		/// Standartkonstruktor
		/// </summary>
		/// <param name="name">Name des Kanals</param>
		/// <param name="xOffset">Anzahl der vorab einzufügenden Leerwerte</param>
		/// <param name="Axis">Achse der Kurve</param>
		public CurveChannel(String name, int xOffset, CCAxis Axis)
			: base(name)
		{
			Values = new CCValues(Axis);
			Data = new List<long?>();
			Values.Style.GapSpan = new TimeSpan(0, 0, 0, 1);
			Name = name;
			Values.Name = name;
			Length = 1;
			createOffset(xOffset);
			List<EvaluationCard> list = EvaluationCard.LoadList();
			EvalCard = list.FindLast(ec => ec.Identification == EvaluationCard.IntRawData);
		}
		#endregion
		#region Methoden
		/// <summary>
		/// Liest bitweise aus Bitbuffer
		/// </summary>
		/// <param name="canPackageData">Nutzdaten der CAN-Nachricht</param>
		/// <returns>Erfolgreich?</returns>
		public bool AssignData(byte[] canPackageData)
		{
			long data = 0x0;
			// Builds a mask of the lowest Length bits; a shift by 64 would wrap to 0, so Length 64
			// keeps all bits.
			long bitmask = Length < 64 ? ~((long)-1 << Length) : -1; // z.B.: length = 3 -> bitmask = 0x0007: 00000000 00000111
												  // Ueberlauf (über das achte Bit hinaus) verhindern
			if (Startbit + Length > canPackageData.Length * 8)
			{
				return false;
			}
			for (int i = 0; i < canPackageData.Length; i++)
			{
				// Bytes are assembled little-endian: byte i goes to bits 8*i and up. Bytes beyond
				// the eighth wrap their shift and overlap lower bytes.
				data += (long)canPackageData[i] << 8 * i;
			}
			// The shift is arithmetic, so with eight bytes and the top bit set, sign bits come in
			// from the left; the mask then removes them.
			data >>= Startbit;
			data &= bitmask;
			Data.Add(data);
			return true;
		}

		/// <summary>
		/// Repeats the last sample, or adds null when there is none, so every channel keeps one
		/// entry per received frame.
		/// </summary>
		public void AssignData()
		{
			Data.Add(Data.Any() ? Data.Last() : null);
		}
		/// <summary>
		/// Pushes the samples from firstValue onward to the curve. Returns false if firstValue is
		/// past the data or the standard card type is not one of the three handled.
		/// </summary>
		public bool Evaluate(int firstValue)
		{
			if (Data.Count == 0)
				Data.Add(null);
			if (firstValue > Data.Count)
				return false;
			else
			{
				if (EvaluationCard.standardCards.Contains(EvalCard.Identification))
				{
					List<long?> values = Data.GetRange(firstValue, Data.Count - firstValue);
					// When the curve starts at sample 0, a leading null is inserted and the last
					// value is repeated, so the list is two longer than the data.
					if (firstValue == 0)
						values.Insert(0, null);
					values.Add(Data.Last());
					switch (EvalCard.Identification)
					{
						case "Bool (raw data)":
							Values.SetValues(values.ConvertAll(NullableConverter<long>.ToBool).ToArray());
							break;
						case "Int32 (raw data)":
							Values.SetValues(values.ConvertAll(NullableConverter<long>.ToInt32).ToArray());
							break;
						case "Double (raw data)":
							Values.SetValues(values.ConvertAll(NullableConverter<long>.BitWiseFromInt64ToDouble).ToArray());
							break;

						default:
							return false;
					}
				}
				else
				{
					// As with the raw data: with firstValue 0 a leading null comes first, and the last
					// value is repeated, so the list is two longer than the data.
					List<double?> datas = new List<double?>();
					if (firstValue == 0)
					{
						datas.Add(default(double?));
					}

					for (int i = 0; i < Data.Count; i++)
					{
						if ((Data[i]).HasValue)
						{
							// vorzeichenrichtig evaluieren
							double data = ((Int64)Data[i]-EvalCard.DigiMinValue) * EvalCard.K + EvalCard.PhysMinValue;
							datas.Add(data);

						}
						else
						{
							datas.Add(default(double?));
						}
					}
					datas.Add(datas.Last());
					Values.SetValues(datas.GetRange(firstValue, datas.Count - firstValue).ToArray());
				}
				return true;
			}
		}
		/// <summary>
		/// fügt die Null-Werte ein, die dafür sorgen, dass die Kurven bei dem Wert einsetzen, von dem aktiv eingeblendet wird.
		/// </summary>
		/// <param name="xOffset"></param>
		private void createOffset(int xOffset)
		{
			for (int i = 0; i < xOffset; i++)
			{
				AssignData();
			}
		}

		/// <summary>
		/// Messwerte Löschen
		/// </summary>
		public void Reset()
		{
			// The channel keeps its sample count and refills it with nulls, staying aligned with
			// the other channels.
			int offset = Data.Count;
			Data.Clear();
			createOffset(offset);
		}

		/// <summary>
		/// Values-Objekt mit neuer Acse erzeugen, aber alle anderen wichtigen Parameter übernehmen
		/// </summary>
		/// <param name="newAxis"></param>
		public void RecreateValues(CCAxis newAxis)
		{
			// Only Name and Visible are carried over; the style, including GapSpan, and the stored
			// values start fresh.
			var oldValues = Values;

			Values = new CCValues(newAxis);
			Values.Name = oldValues.Name;
			Values.Visible = oldValues.Visible;
		}

		public CanPropertyBag Property
		{
			get
			{
				return new CurveChannelPropertyBag(this);
			}
		}
		#endregion
	}
	public class CurveChannelConverter : System.ComponentModel.StringConverter
	{
		/// <summary>Gibt zurück, ob die Werte in der Liste sind.</summary>
		/// <returns>true, wenn die Liste standardmäßig angezeigt werden soll, andernfalls false.</returns>
		public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
		{
			return true;
		}
		/// <summary>Gibt zurück, ob die Liste keine Standardwerte enthält, die in einer Bearbeitungsnebenstelle angezeigt werden müssen.</summary>
		/// <returns>false, wenn die Liste standardmäßig in einer Bearbeitungsnebenstelle angezeigt werden soll, andernfalls true, wenn sicher ist, dass keine anderen Werte als die Standardwerte sein können.</returns>
		public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
		{
			// Only the axis property allows values outside the list.
			if (context.PropertyDescriptor.Name == RM.GetString("ccpb.properties.axis.name"))
			{
				return false;
			}
			return true;
		}
		/// <summary>Gibt eine Collection von Standardwerten für die angegebene Auflistung zurück.</summary>
		/// <returns>Eine Auflistung von Standardobjekten oder null, wenn kein Standardwert vorhanden ist.</returns>
		public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
		{
			switch (context.PropertyDescriptor.PropertyType.FullName)
			{
				case "Curve.CCAxis":
					// dieser Fall wird nur bei den Static Properties erwischt!
					if (context.Instance is Array)
					{
						CurveWindow.Instance.UpdateAxisCollection();
					}
					else // sonst ist eine bestimmte Instance gewählt
					{
						var instance = (CurveChannelPropertyBag)context.Instance;
						CurveWindow.Instance.UpdateAxisCollection(instance.Channel.EvalCard.Identification);
					}
					return new StandardValuesCollection(CurveWindow.Instance.AxisCollection);

				case "System.Type":
					List<EvaluationCard> list = EvaluationCard.LoadList();
					List<String> types = new List<string>();
					foreach (EvaluationCard ec in list)
					{
						types.Add(ec.Identification);
					}
					return new StandardValuesCollection(types);
			}
			return new StandardValuesCollection(new string[] { "Error" });
		}
	}
}
