/*
 * Decodes the 11-bit COB-ID of a CAN frame into a DeviceNet message group and reassembles
 * fragmented DeviceNet messages. GroupFactory picks a group class (Group1 to Group4, or Invalid)
 * from the COB-ID bits; each group class reads and writes its own ID, source MAC and destination
 * MAC bit fields inside a private copy of the COB-ID. Its static helpers wrap a bare COB-ID in a
 * minimal CAN package so that editors can read or rewrite one field and get the new COB-ID back.
 * DeviceNetPackage keeps one such group for its frame and builds an explicit-messaging
 * sub-protocol chain for it. When that chain holds a first fragment, the package becomes a stream,
 * and StreamSegment checks and appends the later fragments and acknowledgements, tracking Pending,
 * Complete, Error or Timeover.
 */
using System;
using System.Collections;
using System.ComponentModel;
using CanComm;
using CommBase;
using CommBase.Protocol;
using ControlsBase;

namespace DeviceNetProtocol
{
	/// <summary>
	/// DeviceNet メッセージを表すクラスです。
	/// </summary>
	public class DeviceNetPackage : IDeviceNetPackage, CommBase.Protocol.IPackage, CommBase.Protocol.IStream
	{
		/// <summary>
		/// DeviceNet メッセージのメッセージグループを表します。
		/// DeviceNetPackage オブジェクトは、それぞれメッセージグループに対応する
		/// IMessageGroup オブジェクトへの処理を委譲します。
		/// </summary>
		public interface IMessageGroup
		{
			/// <summary>
			///  メッセージグループを 1 から 4 の値で表した
			///  メッセージグループ番号を取得します。
			/// </summary>
			int Group {get;}

			/// <summary>
			///  COB-ID に含まれるメッセージグループに
			///  固有の ID を設定、取得します。
			/// </summary>
			int ID {get;set;}

			/// <summary>
			///  ID を文字列表現にして取得します。
			/// </summary>
			string IDText {get;}

			/// <summary>
			///  送信元 MAC ID を取得・設定します。
			/// </summary>
			int SrcNode {get;set;}

			/// <summary>
			///  宛先 MAC ID を取得・設定します。
			///  メッセージグループが宛先 MAC ID をサポートしていない場合は
			///  アクセスできません。
			/// </summary>
			int DstNode {get;set;}

			/// <summary>
			///  COB-ID を 11ビットの整数値で取得します。
			/// </summary>
			int CobId {get;}

			/// <summary>
			///  ID プロパティ用のコンポーネントモデルの TypeConverter を
			///  取得します。
			/// </summary>
			TypeConverter GetIdConverter();

			/// <summary>
			///  SrcNode プロパティ用のコンポーネントモデルの TypeConverter を
			///  取得します。
			/// </summary>
			TypeConverter GetSrcIdConverter();

			/// <summary>
			///  DstNode プロパティ用のコンポーネントモデルの TypeConverter を
			///  取得します。
			/// </summary>
			TypeConverter GetDstIdConverter();

			/// <summary>
			///  ID プロパティの開始値を取得します。
			/// </summary>
			int StartValue {get;}

			/// <summary>
			///  メッセージグループが宛先 MAC ID をサポートしているかどうかを
			///  示す真偽値を取得します。
			///  true ならば、メッセージグループは宛先 MAC ID をサポートしています。
			/// </summary>
			bool ImplementsDestinationId {get;}

			/// <summary>
			///  メッセージグループが送信元 MAC ID をサポートしているかどうか
			///  を示す真偽値を取得します。
			///  true ならば、メッセージグループは送信元 MAC ID をサポートしています。
			/// </summary>
			bool ImplementsSourceId {get;}
		}

		/// <summary>
		///  IMessageGroup のオブジェクトを生成します。
		/// </summary>
		public class GroupFactory
		{
			/// <summary>
			/// 指定されたパッケージのインスタンスから
			/// メッセージグループに委譲するインスタンスを生成します。
			/// </summary>
			/// <param name="package">パッケージ</param>
			/// <returns>メッセージグループのインスタンス</returns>
			public IMessageGroup Create(CanComm.ICanPackage package)
			{
				// CreateGroup does all the work; it falls back to an Invalid group when GetGroupNo
				// rejects the COB-ID, so in practice one of the five group classes is returned.
				IMessageGroup group = CreateGroup(package);
				return group;
			}

			#region MyCanPackage

			/// <summary>
			/// Minimal ICanPackage that carries only a COB-ID, so that the static helpers below can
			/// build a group from a bare integer. Its other members return fixed values, and its
			/// setters discard what they are given.
			/// </summary>
			private class MyCanPackage : CanComm.ICanPackage
			{
				public MyCanPackage(int ci)
				{
					cobid = ci;
				}

				#region ICanPackage メンバ

				public uint ID
				{
					get
					{
						return 0;
					}
					set
					{
					}
				}

				public byte[] Data
				{
					get
					{
						return null;
					}
				}

				public CommBase.Protocol.IPackage DeviceNet
				{
					get
					{
						return null;
					}
					set
					{
					}
				}

				public bool RTR
				{
					get
					{
						return false;
					}
				}

				public int COBID
				{
					get
					{
						return cobid;
					}
				}

				public CommBase.Protocol.IPackage CanOpen
				{
					get
					{
						return null;
					}
					set
					{
					}
				}

				public byte DLC
				{
					get
					{
						return 0;
					}
				}

				public DateTime Time
				{
					get
					{
						return DateTime.Now;
					}
					set
					{
					}
				}

				public bool TimeValid
				{
					get
					{
						return false;
					}
				}

				#endregion

				#region ICommPackage メンバ

				public int BrushIndex { get; set; }

				public void SetCanOpen(CommBase.Protocol.IPackage package)
				{
					CanOpen = package;
				}

				public void SetDeviceNet(CommBase.Protocol.IPackage package)
				{
					DeviceNet = package;
				}

				#endregion

				#region ICloneable メンバ

				/// <summary>
				/// The copy gets the same COB-ID; CanOpen and DeviceNet read back as null here, so
				/// only the COB-ID matters.
				/// </summary>
				public object Clone()
				{
					MyCanPackage pack = new MyCanPackage(cobid);

					pack.CanOpen = CanOpen;
					pack.DeviceNet = DeviceNet;
					return pack;
				}

				#endregion

				private int cobid;
			}
			#endregion

			#region class Group1

			/// <summary>
			/// Group 1 layout: bit 10 is 0, bits 9..6 hold the 4-bit message ID and bits 5..0 hold
			/// the source MAC ID. There is no destination MAC in this group.
			/// </summary>
			private class Group1 : IMessageGroup
			{
				#region メッセージグループの ID

				/// <summary>
				/// Display texts for message IDs 12 to 15, in order; index = ID - StartValue.
				/// </summary>
				private static string[] idTexts = new string[]{
																	RM.GetString("idTexts1"),
																	RM.GetString("idTexts2"),
																	RM.GetString("idTexts3"),
																	RM.GetString("idTexts4")};
				#endregion

				public Group1(CanComm.ICanPackage package)
				{
					this.package = package;
					cobid = package.COBID;
				}

	#region IMessageGroup メンバ

				public int Group
				{
					get
					{
						return 1;
					}
				}

				/// <summary>
				/// ID reads bits 9..6 of the COB-ID. For example 0x3C5 &gt;&gt; 6 = 0xF, so the ID
				/// is 15 and the source MAC (0x3C5 &amp; 0x3F) is 5.
				/// </summary>
				public int ID
				{
					get
					{
						int id = (cobid >> 6) & 0xF;

						// Raw values 0 to 11 are reported as 12, so the getter only ever yields 12
						// to 15 and IDText always finds an entry.
						return id < iStartValue ? iStartValue : id;
					}
					set
					{
						// Clear bits 9..6 before OR-ing in the new value, otherwise old ID bits
						// would remain set; values above 15 are cut to their low 4 bits.
						cobid &= ~(0xF << 6);
						cobid |= (value & 0xF) << 6;
					}
				}

				public string IDText
				{
					get
					{
						// The upper limit works out to StartValue + length - 1, that is 15 for the
						// four texts.
						if (ID >= StartValue && ID <= StartValue + idTexts.GetUpperBound(0) - idTexts.GetLowerBound(0))
							return idTexts[ID - StartValue];
						else
							return String.Empty;
					}
				}

				public int SrcNode
				{
					get
					{
						return cobid & 0x3F;
					}
					set
					{
						// Values above 63 leave the COB-ID unchanged instead of being truncated;
						// negative values still pass and are masked to 6 bits.
						if (value > 0x3F)
							return;
						cobid &= ~0x3F;
						cobid |= value & 0x3F;
					}
				}

				/// <summary>
				/// Group 1 has no destination MAC, so the getter returns -1 and the setter ignores
				/// its value.
				/// </summary>
				public int DstNode
				{
					get
					{
						return -1;
					}
					set
					{
					}
				}

				public int CobId
				{
					get
					{
						return cobid;
					}
				}

				public TypeConverter GetIdConverter()
				{
					return new IDConverter(idTexts);
				}

				/// <summary>
				/// The source MAC editor offers 64 values, matching the 6-bit field.
				/// </summary>
				public TypeConverter GetSrcIdConverter()
				{
					return new NumberTypeConverter(64);
				}

				public TypeConverter GetDstIdConverter()
				{
					return null;
				}

				public int StartValue
				{
					get
					{
						return iStartValue;
					}
				}

				public bool ImplementsDestinationId
				{
					get
					{
						return false;
					}
				}

				public bool ImplementsSourceId
				{
					get
					{
						return true;
					}
				}

	#endregion

	#region Fields

				/// <summary>
				/// Lowest message ID this group reports; also the offset into idTexts.
				/// </summary>
				private const int iStartValue = 12;

				CanComm.ICanPackage package;
				private int cobid;

	#endregion
			}

	#endregion

	#region class Group2

			/// <summary>
			/// Group 2 layout: bits 10..9 are 1 and 0, bits 8..3 hold one 6-bit MAC ID and bits
			/// 2..0 hold the message ID. Whether the MAC field is the source or the destination
			/// depends on the message ID.
			/// </summary>
			private class Group2 : IMessageGroup
			{
				#region メッセージグループの ID

				private static string[] idTexts = new string[]{
																	  RM.GetString("idTexts5"),
																	  RM.GetString("idTexts6"),
																	  RM.GetString("idTexts7"),
																	  RM.GetString("idTexts8"),
																	  RM.GetString("idTexts9"),
																	  RM.GetString("idTexts10"),
																	  RM.GetString("idTexts11"),
																	  RM.GetString("idTexts12")};

				#endregion

				#region メッセージ ID の enumerator

				/// <summary>
				/// Values 0 to 7 match the 3-bit message ID field, and their order matches idTexts.
				/// </summary>
				public enum MessageID
				{
					MasterBitStrobe = 0,
					MasterMulticastPoll,
					MasterAck,
					SlaveResponse,
					MasterExplicitRequest,
					MasterPollCommand,
					Group2Request,
					DupMacIDCheck
				}

				#endregion

				#region コンストラクタ

				public Group2(CanComm.ICanPackage package)
				{
					this.package = package;
					cobid = package.COBID;
				}

				#endregion

				#region IMessageGroup メンバ

				public int Group
				{
					get
					{
						return 2;
					}
				}

				/// <summary>
				/// ID is the low 3 bits. For example 0x41C &amp; 7 = 4, which is
				/// MasterExplicitRequest.
				/// </summary>
				public int ID
				{
					get
					{
						return cobid & 7;
					}
					set
					{
						cobid &= ~7;
						cobid |= value & 7;
					}
				}

				public string IDText
				{
					get
					{
						if (ID >= StartValue && ID <= StartValue + idTexts.GetUpperBound(0) - idTexts.GetLowerBound(0))
							return idTexts[ID - StartValue];
						else
							return String.Empty;
					}
				}

				/// <summary>
				/// Only MasterBitStrobe and SlaveResponse treat the MAC field as the source. For
				/// other IDs the getter returns -1 and the setter does nothing, so set ID before
				/// SrcNode.
				/// </summary>
				public int SrcNode
				{
					get
					{
						switch (ID)
						{
							case (int)MessageID.MasterBitStrobe:
							case (int)MessageID.SlaveResponse:
								return (cobid >> 3) & 0x3F;
						}
						return -1;
					}
					set
					{
						switch (ID)
						{
							case (int)MessageID.MasterBitStrobe:
							case (int)MessageID.SlaveResponse:
								// 0x1F8 covers bits 8..3, the 6-bit MAC field shifted by 3.
								cobid &= ~0x1F8;
								cobid |= (value & 0x3F) << 3;
								break;
							default:
								break;
						}
					}
				}

				/// <summary>
				/// The same bits 8..3 are read as the destination for the other six IDs. For
				/// example 0x41C &gt;&gt; 3 = 0x83, and 0x83 &amp; 0x3F = 3, giving destination MAC
				/// 3.
				/// </summary>
				public int DstNode
				{
					get
					{
						switch (ID)
						{
							case (int)MessageID.MasterMulticastPoll:
							case (int)MessageID.MasterAck:
							case (int)MessageID.MasterExplicitRequest:
							case (int)MessageID.MasterPollCommand:
							case (int)MessageID.Group2Request:
							case (int)MessageID.DupMacIDCheck:
								return (cobid >> 3) & 0x3F;
						}
						return -1;
					}
					set
					{
						switch (ID)
						{
							case (int)MessageID.MasterMulticastPoll:
							case (int)MessageID.MasterAck:
							case (int)MessageID.MasterExplicitRequest:
							case (int)MessageID.MasterPollCommand:
							case (int)MessageID.Group2Request:
							case (int)MessageID.DupMacIDCheck:
								cobid &= ~0x1F8;
								cobid |= (value & 0x3F) << 3;
								break;
						}
					}
				}

				public int CobId
				{
					get
					{
						return cobid;
					}
				}

				public TypeConverter GetIdConverter()
				{
					return new IDConverter(idTexts);
				}

				public TypeConverter GetSrcIdConverter()
				{
					// Converters follow the current message ID, so a property editor shows only
					// the MAC field that applies.
					return ImplementsSourceId ? new NumberTypeConverter(64) : null;
				}

				public TypeConverter GetDstIdConverter()
				{
					return ImplementsDestinationId ? new NumberTypeConverter(64) : null;
				}

				public int StartValue
				{
					get
					{
						return 0;
					}
				}

				/// <summary>
				/// These case lists must stay in step with the DstNode and SrcNode switches; each
				/// message ID is either source-only or destination-only.
				/// </summary>
				public bool ImplementsDestinationId
				{
					get
					{
						switch (ID)
						{
							case (int)MessageID.MasterMulticastPoll:
							case (int)MessageID.MasterAck:
							case (int)MessageID.MasterExplicitRequest:
							case (int)MessageID.MasterPollCommand:
							case (int)MessageID.Group2Request:
							case (int)MessageID.DupMacIDCheck:
								return true;
							default:
								break;
						}
						return false;
					}
				}

				public bool ImplementsSourceId
				{
					get
					{
						switch (ID)
						{
							case (int)MessageID.MasterBitStrobe:
							case (int)MessageID.SlaveResponse:
								return true;
							default:
								break;
						}
						return false;
					}
				}

				#endregion

				#region フィールド

				CanComm.ICanPackage package;
				private int cobid;

				#endregion
			}
			#endregion

			#region class Group3

			/// <summary>
			/// Group 3 layout: bits 10..9 are both 1, bits 8..6 hold a 3-bit message ID and bits
			/// 5..0 hold the source MAC ID. It also decodes the data bytes of IDs 5 and 6 into
			/// fields and a text description.
			/// </summary>
			private class Group3 : IMessageGroup
			{
				#region メッセージグループの ID

				private static string[] idTexts = new string[]{
																	  RM.GetString("idTexts13"),
																	  RM.GetString("idTexts14")};
				#endregion

				public Group3(CanComm.ICanPackage package)
				{
					cobid = package.COBID;
					this.package = package;
				}

				#region IMessageGroup メンバ

				public int Group
				{
					get
					{
						return 3;
					}
				}

				/// <summary>
				/// ID reads bits 8..6. A raw value below 5, or equal to 7, is reported as 5, so the
				/// getter yields only 5 or 6.
				/// </summary>
				public int ID
				{
					get
					{
						int id = (cobid >> 6) & 0x7;

						return id >= iStartValue && id != 7 ? id : iStartValue;
					}
					set
					{
						cobid &= ~(0x7 << 6);
						cobid |= (value & 0x7) << 6;
					}
				}

				/// <summary>
				/// IDs 5 and 6 map to the two texts; any other value gives an empty string.
				/// </summary>
				public string IDText
				{
					get
					{
						switch (ID)
						{
							case 5:
								return idTexts[0];
							case 6:
								return idTexts[1];
							case 7:
								return RM.GetString("invalid");
							default:
								return String.Empty;
						}
					}
				}

				/// <summary>
				/// Unlike Group1, the setter masks out-of-range values to 6 bits instead of
				/// ignoring them.
				/// </summary>
				public int SrcNode
				{
					get
					{
						return cobid & 0x3F;
					}
					set
					{
						cobid &= ~0x3F;
						cobid |= value & 0x3F;
					}
				}

				public int DstNode
				{
					get
					{
						return -1;
					}
					set
					{
					}
				}

				public int CobId
				{
					get
					{
						return cobid;
					}
				}

				public TypeConverter GetIdConverter()
				{
					return new IDConverter(idTexts);
				}

				public TypeConverter GetSrcIdConverter()
				{
					return new NumberTypeConverter(64);
				}

				public TypeConverter GetDstIdConverter()
				{
					return null;
				}

				public int StartValue
				{
					get
					{
						return iStartValue;
					}
				}

				public bool ImplementsDestinationId
				{
					get
					{
						return false;
					}
				}

				public bool ImplementsSourceId
				{
					get
					{
						return true;
					}
				}

				#endregion

				#region GetFields

				/// <summary>
				/// Sixteen entries so that any 4-bit message-body-format nibble from a data byte
				/// indexes safely.
				/// </summary>
				private static readonly string[] MessageBodyFormatValue =
					new string[]{
									RM.GetString("MessageBodyFormatValue1"),
									RM.GetString("MessageBodyFormatValue2"),
									RM.GetString("MessageBodyFormatValue3"),
									RM.GetString("MessageBodyFormatValue4"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),};

				/// <summary>
				/// Sixteen entries indexed by the high nibble of data byte 3, so every nibble value
				/// has a text.
				/// </summary>
				private static readonly string[] GroupSelect =
					new string[]{
									RM.GetString("messageGroup1"),
									RM.GetString("messageGroup2"),
									RM.GetString("reserved"),
									RM.GetString("messageGroup3"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),
									RM.GetString("reserved"),};

				/// <summary>
				/// Builds display fields from the frame's data bytes for IDs 5 and 6, using the
				/// service code in byte 1. Returns null for other IDs, other service codes or
				/// too-short data.
				/// </summary>
				public IField[] GetFields()
				{
					switch (ID)
					{
						case iStartValue:
							// ID 5 needs at least 6 bytes before either service is decoded, so the
							// inner length checks below always pass.
							if (package.Data.Length < 6)
								return null;
							// The low 7 bits of byte 1 hold the service code; bit 7 is the
							// request/response flag, shown separately.
							int id = package.Data[1] & 0x7F;		// サービスコード
							if (id == (int)ServiceCode.Open)
							{
								if (package.Data.Length >= 6)
								{
									// The connection instance ID is little-endian in bytes 4 and
									// 5. For example bytes 0x34 and 0x12 give 0x1234.
									ushort connid = (ushort)(package.Data[4] | (package.Data[5] << 8));
									// Each 64-bit mask places data byte n at bits (63 - 8n)..(56 -
									// 8n). For example, 0x3F00000000000000 is the low 6 bits of
									// byte 0.
									return new IField[]{
															new Field(0x8000000000000000UL, RM.GetString("field.frag"), ((package.Data[0] >> 7) & 0x1).ToString(), String.Empty),
															new Field(0x4000000000000000UL, RM.GetString("field.xid"), ((package.Data[0] >> 6) & 0x1).ToString(), String.Empty),
															new Field(0x3F00000000000000UL, RM.GetString("field.macID"), (package.Data[0] & 0x3F).ToString("X"), String.Empty),
															new Field(0x0080000000000000UL, RM.GetString("field.R/R"), ((package.Data[1] >> 7) & 0x1).ToString(), RM.GetString("field.desc.R/R")),
															new Field(0x007F000000000000UL, RM.GetString("field.serviceCode"), (package.Data[1] & 0x7F).ToString("X"), RM.GetString("field.desc.serviceCode")),
															new Field(0x0000F00000000000UL, RM.GetString("field.reserved"), ((package.Data[2] >> 4) & 0xF).ToString("X"), RM.GetString("field.desc.reserved")),
															new Field(0x00000F0000000000UL, RM.GetString("field.actualMsgBodyFormat"), ((package.Data[2] & 0xF).ToString("X") + ": " + MessageBodyFormatValue[package.Data[2] & 0xF]), RM.GetString("field.desc.actualMsgBodyFormat")),
															new Field(0x000000F000000000UL, RM.GetString("field.destinationMessageID"), ((package.Data[3] >> 4) & 0xF).ToString("X"), String.Empty),
															new Field(0x0000000F00000000UL, RM.GetString("field.sourceMessageID"), (package.Data[3] & 0xF).ToString("X"), String.Empty),
															new Field(0x00000000FFFF0000UL, RM.GetString("field.connInstanceID"), connid.ToString("X"), String.Empty)};
								}
							}
							else if (id == (int)ServiceCode.Close)
							{
								if (package.Data.Length >= 4)
								{
									return new IField[]{
															new Field(0x8000000000000000UL, RM.GetString("field.frag"), ((package.Data[0] >> 7) & 0x1).ToString(), String.Empty),
															new Field(0x4000000000000000UL, RM.GetString("field.xid"), ((package.Data[0] >> 6) & 0x1).ToString(), String.Empty),
															new Field(0x3F00000000000000UL, RM.GetString("field.macID"), (package.Data[0] & 0x3F).ToString("X"), String.Empty),
															new Field(0x0080000000000000UL, RM.GetString("field.R/R"), ((package.Data[1] >> 7) & 0x1).ToString(), RM.GetString("field.desc.R/R")),
															new Field(0x007F000000000000UL, RM.GetString("field.serviceCode"), (package.Data[1] & 0x7F).ToString("X"), RM.GetString("field.desc.serviceCode2"))};
								}
							}
							break;

						case 6:
							// ID 6 only needs 2 bytes to read the service code; each service then
							// needs at least 4 bytes.
							if (package.Data.Length < 2)
								return null;
							int id2 = package.Data[1] & 0x7F;		// サービスコード
							if (id2 == (int)ServiceCode.Open)
							{
								if (package.Data.Length >= 4)
								{
									return new IField[]{
															new Field(0x8000000000000000UL, RM.GetString("field.frag"), ((package.Data[0] >> 7) & 0x1).ToString(), String.Empty),
															new Field(0x4000000000000000UL, RM.GetString("field.xid"), ((package.Data[0] >> 6) & 0x1).ToString(), String.Empty),
															new Field(0x3F00000000000000UL, RM.GetString("field.macID"), (package.Data[0] & 0x3F).ToString("X"), String.Empty),
															new Field(0x0080000000000000UL, RM.GetString("field.R/R"), ((package.Data[1] >> 7) & 0x1).ToString(), RM.GetString("field.desc.R/R2")),
															new Field(0x007F000000000000UL, RM.GetString("field.serviceCode"), (package.Data[1] & 0x7F).ToString("X"), RM.GetString("field.desc.serviceCode")),
															new Field(0x0000F00000000000UL, RM.GetString("field.reserved"), ((package.Data[2] >> 4) & 0xF).ToString("X"), RM.GetString("field.desc.reserved")),
															new Field(0x00000F0000000000UL, RM.GetString("field.reqMsgBodyFormat"), ((package.Data[2] & 0xF).ToString("X") + ": " + MessageBodyFormatValue[package.Data[2] & 0xF]), RM.GetString("field.desc.reqMsgBodyFormat")),
															new Field(0x000000F000000000UL, RM.GetString("field.groupSelect"),
																((package.Data[3] >> 4) & 0xF).ToString("X") + ": " + GroupSelect[(package.Data[3] >> 4) & 0xF], RM.GetString("field.desc.groupSelect")),
															new Field(0x0000000F00000000UL, RM.GetString("field.sourceMessageID"), (package.Data[3] & 0xF).ToString("X"), String.Empty)};
								}
							}
							else if (id2 == (int)ServiceCode.Close)
							{
								if (package.Data.Length >= 4)
								{
									// For ID 6 Close, the connection instance ID is little-endian
									// in bytes 2 and 3.
									ushort connid = (ushort)(package.Data[2] | (package.Data[3] << 8));
									return new IField[]{
															new Field(0x8000000000000000UL, RM.GetString("field.frag"), ((package.Data[0] >> 7) & 0x1).ToString(), String.Empty),
															new Field(0x4000000000000000UL, RM.GetString("field.xid"), ((package.Data[0] >> 6) & 0x1).ToString(), String.Empty),
															new Field(0x3F00000000000000UL, RM.GetString("field.macID"), (package.Data[0] & 0x3F).ToString("X"), String.Empty),
															new Field(0x0080000000000000UL, RM.GetString("field.R/R"), ((package.Data[1] >> 7) & 0x1).ToString(), RM.GetString("field.desc.R/R2")),
															new Field(0x007F000000000000UL, RM.GetString("field.serviceCode"), (package.Data[1] & 0x7F).ToString("X"), RM.GetString("field.desc.serviceCode2")),
															new Field(0x0000FFFF00000000UL, RM.GetString("field.connInstanceID"), connid.ToString("X"), RM.GetString("field.desc.connInstanceID"))};
								}
							}
							break;

						default:
							break;
					}
					return null;
				}

				#endregion

				#region Description

				/// <summary>
				/// One-line summary of the same cases GetFields decodes. It returns an empty
				/// string, not null, when nothing matches.
				/// </summary>
				public string Description
				{
					get
					{
						switch (ID)
						{
							case iStartValue:
								// With fewer than 2 bytes there is no service code, so the switch
								// falls through to the empty result.
								if (package.Data.Length < 2)
								{
									break;
								}
								int id = package.Data[1] & 0x7F;		// サービスコード
								if (id == (int)ServiceCode.Open)
								{
									if (package.Data.Length >= 6)
									{
										// Same little-endian connection ID as in GetFields; it is
										// inserted into the localized success text.
										ushort connid = (ushort)(package.Data[4] | (package.Data[5] << 8));
										return string.Format(RM.GetString("openConnectionSucceeded"), connid);
									}
								}
								else if (id == (int)ServiceCode.Close)
								{
									if (package.Data.Length >= 4)
									{
										return string.Format(RM.GetString("closeConnectionSucceeded"));
									}
								}
								break;

							case 6:
								if (package.Data.Length < 2)
								{
									break;
								}
								int id2 = package.Data[1] & 0x7F;		// サービスコード
								if (id2 == (int)ServiceCode.Open)
								{
									if (package.Data.Length >= 4)
									{
										return RM.GetString("openConnection");
									}
								}
								else if (id2 == (int)ServiceCode.Close)
								{
									if (package.Data.Length >= 4)
									{
										// Bytes 2 and 3 give the connection ID to close,
										// little-endian.
										ushort connid = (ushort)(package.Data[2] | (package.Data[3] << 8));
										return string.Format(RM.GetString("closeConnectionID"), connid);
									}
								}
								break;

							default:
								break;
						}
						return String.Empty;
					}
				}

				#endregion

				#region フィールド

				/// <summary>
				/// Lowest reported message ID; GetFields and Description switch on it as a case
				/// label.
				/// </summary>
				private const int iStartValue = 5;
				private CanComm.ICanPackage package;
				private int cobid;

				#endregion
			}
			#endregion

			#region class Group4

			/// <summary>
			/// Group 4 layout: bits 10..6 are all 1 and bits 5..0 hold the message ID. There are no
			/// source or destination MAC IDs.
			/// </summary>
			private class Group4 : IMessageGroup
			{
				#region メッセージグループの ID

				private static string[] idTexts = new string[]{
																	  RM.GetString("communicationFaultedResponse"),//コミュニケーション障害ノードによる障害発生通知
																	  RM.GetString("communicationFaultedRequest"),	//コミュケーション障害リセット要求
																	  RM.GetString("offlineOwnershipResponse"),	//オフライン所有権放棄通知
																	  RM.GetString("offlineOwnershipRequest")};	//所有権リトライ要求
				#endregion

				public Group4(CanComm.ICanPackage package)
				{
					cobid = package.COBID;
					this.package = package;
				}

				#region IMessageGroup メンバ

				public int Group
				{
					get
					{
						return 4;
					}
				}

				/// <summary>
				/// A raw ID of 48 or more sets bits 5 and 4. Together with bits 10..6 this matches
				/// 0x7F0, which GetGroupNo treats as invalid, so a Group4 built by CreateGroup
				/// reads 47 or less.
				/// </summary>
				public int ID
				{
					get
					{
						int id = cobid & 0x3F;

						// Raw values outside 44..48 are reported as 44.
						return id >= StartValue && id <= StartValue + 4 ? id : StartValue;
					}
					set
					{
						// Writing 48 to 63 turns the COB-ID into one that GetGroupNo reports as
						// invalid.
						cobid &= ~0x3F;
						cobid |= value & 0x3F;
					}
				}

				/// <summary>
				/// IDs 44 to 47 select idTexts[ID - 44]; 48 falls outside the four texts and gives
				/// an empty string.
				/// </summary>
				public string IDText
				{
					get
					{
						if (ID < 43)
							return RM.GetString("resrved!!!");
						else if (ID <= StartValue + idTexts.GetUpperBound(0) - idTexts.GetLowerBound(0))
							return idTexts[ID - StartValue];
						else
							return String.Empty;
					}
				}

				/// <summary>
				/// Group 4 carries no MAC IDs, so both node properties read -1 and ignore writes.
				/// </summary>
				public int SrcNode
				{
					get
					{
						return -1;
					}
					set
					{
					}
				}

				public int DstNode
				{
					get
					{
						return -1;
					}
					set
					{
					}
				}

				public int CobId
				{
					get
					{
						return cobid;
					}
				}

				public TypeConverter GetIdConverter()
				{
					return new IDConverter(idTexts);
				}

				public TypeConverter GetSrcIdConverter()
				{
					return null;
				}

				public TypeConverter GetDstIdConverter()
				{
					return null;
				}

				public int StartValue
				{
					get
					{
						return iStartValue;
					}
				}

				public bool ImplementsDestinationId
				{
					get
					{
						return false;
					}
				}

				public bool ImplementsSourceId
				{
					get
					{
						return false;
					}
				}

				#endregion

				#region フィールド

				private const int iStartValue = 44;
				private CanComm.ICanPackage package;
				private int cobid;

				#endregion
			}
			#endregion

			#region class Invalid

			/// <summary>
			/// Used when GetGroupNo rejects a COB-ID. Every field reads as -1, empty or null, and
			/// setters do nothing, so CobId is returned unchanged.
			/// </summary>
			private class Invalid : IMessageGroup
			{
				public Invalid(CanComm.ICanPackage package)
				{
					this.package = package;
					cobid = package.COBID;
				}

				#region IMessageGroup メンバ

				public int Group
				{
					get
					{
						return -1;
					}
				}

				public int ID
				{
					get
					{
						return -1;
					}
					set
					{
					}
				}

				public string IDText
				{
					get
					{
						return String.Empty;
					}
				}

				public int SrcNode
				{
					get
					{
						return -1;
					}
					set
					{
					}
				}

				public int DstNode
				{
					get
					{
						return -1;
					}
					set
					{
					}
				}

				public int CobId
				{
					get
					{
						return cobid;
					}
				}

				public TypeConverter GetIdConverter()
				{
					return null;
				}

				public TypeConverter GetSrcIdConverter()
				{
					return null;
				}

				public TypeConverter GetDstIdConverter()
				{
					return null;
				}

				public int StartValue
				{
					get
					{
						return 0;
					}
				}

				public bool ImplementsDestinationId
				{
					get
					{
						return false;
					}
				}

				public bool ImplementsSourceId
				{
					get
					{
						return false;
					}
				}

				#endregion

				#region フィールド

				private CanComm.ICanPackage package;
				private int cobid;

				#endregion
			}
			#endregion

			#region GroupConverter クラス
			/// <summary>
			/// Offers group numbers 1 to 4 and the localized invalid text. SetGroupNo accepts
			/// exactly these strings.
			/// </summary>
			private class GroupConverter : StringConverter
			{
				private string[] myTextCollection;

				public GroupConverter()
				{
					myTextCollection = new string[]{
													"1",
													"2",
													"3",
													"4",
													RM.GetString("invalid1")};
				}

				public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
				{
					return true;
				}
			
				public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
				{
					return new StandardValuesCollection(myTextCollection);
				}

				public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
				{
					// Not exclusive, so the editor also lets the user type a value outside the
					// list; SetGroupNo returns the COB-ID unchanged for unknown text.
					return false;
				}
			}
			#endregion

			#region IDConverter クラス

			/// <summary>
			/// Lists a group's message ID texts. GetIdValue maps a chosen text back to an ID by its
			/// position plus StartValue.
			/// </summary>
			private class IDConverter : StringConverter
			{
				private string[] myTextCollection;

				public IDConverter(string[] texts)
				{
					myTextCollection = texts;
				}
			
				public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
				{
					return true;
				}
			
				public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
				{
					return new StandardValuesCollection(myTextCollection);
				}

				public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
				{
					// Exclusive, so only the listed texts are offered as values.
					return true;
				}
			}

			#endregion IDConverter クラス

			/// <summary>
			/// Maps the group number string from GetGroupNo to the matching class. Each class
			/// copies the COB-ID at construction, so later edits change only that copy.
			/// </summary>
			private static IMessageGroup CreateGroup(CanComm.ICanPackage package)
			{
				string group;
				// When GetGroupNo returns true it always sets "1" to "4", so one of the cases
				// below is taken.
				if (GetGroupNo(package.COBID, out group))
				{
					switch (group)
					{
						case "1":
							return new Group1(package);
						case "2":
							return new Group2(package);
						case "3":
							return new Group3(package);
						case "4":
							return new Group4(package);
						default:
							break;
					}
				}
				else
				{
					return new Invalid(package);
				}
				return null;
			}

			/// <summary>
			/// Wraps a bare COB-ID so the static helpers can reuse the package-based factory.
			/// </summary>
			private static IMessageGroup CreateGroup(int cobid)
			{
				return CreateGroup(new MyCanPackage(cobid));
			}

			#region コネクション ID に関するメソッド

			/// <summary>
			/// The tests run from most to least specific. Group 4's pattern also matches group 3's
			/// mask, and the invalid pattern matches both. For example, 0x7F2 is invalid, 0x7C5 is
			/// group 4, 0x6C5 is group 3, 0x41C is group 2 and 0x2C5 is group 1.
			/// </summary>
			public static bool GetGroupNo(int cobid, out string group)
			{
				group = null;
				// Bits 10..4 all set mark the invalid range.
				if ((cobid & 0x7F0) == 0x7F0)
				{
					return false;
				}
				else if ((cobid & 0x7C0) == 0x7C0)
				{
					group = "4";
				}
				else if ((cobid & 0x600) == 0x600)
				{
					group = "3";
				}
				else if ((cobid & 0x600) == 0x400)
				{
					group = "2";
				}
				else if ((cobid & 0x400) == 0x000)
				{
					group = "1";
				}
				else
					return false;
				return true;
			}

			public static string GetID(int cid)
			{
				IMessageGroup group = CreateGroup(cid);
				return (group == null ? "" : group.IDText);
			}
			
			public static int GetSrcNode(int cid)
			{
				IMessageGroup group = CreateGroup(cid);

				return (group == null ? -1 : group.SrcNode);
			}

			public static int GetDstNode(int cid)
			{
				IMessageGroup group = CreateGroup(cid);

				return (group == null ? -1 : group.DstNode);
			}

			/// <summary>
			/// Rewrites only the group selector bits of a COB-ID. For example, 0x2C5 with "2"
			/// becomes 0x005 | 0x400 = 0x405.
			/// </summary>
			public static int SetGroupNo(int cid, string value)
			{
				// The localized invalid text is compared case-insensitively and treated like "-1".
				if (string.Compare(RM.GetString("invalid1"), value, true) == 0)
					value = "-1";
				switch (value)
				{
					// Setting bits 10..4 puts the COB-ID in the invalid range; it is returned
					// without the normalization pass below.
					case "-1":
						cid |= 0x7F0;
						return cid;

					case "4":
						// Clears bits 10..4 (including bits 5 and 4 of the lower fields) before
						// the group's fixed pattern is OR-ed in.
						cid &= ~0x7F0;
						cid |= 0x7C0;
						break;
					case "3":
						cid &= ~0x7F0;
						cid |= 0x600;
						break;
					case "2":
						cid &= ~0x7F0;
						cid |= 0x400;
						break;
					case "1":
						cid &= ~0x7F0;
						cid |= 0x000;
						break;
					default:
						return cid;
				}

				// The COB-ID is decoded again under the new group.
				IMessageGroup group = CreateGroup(cid);
				// Writing each getter back into its setter stores the values as the new group
				// decodes them. For example, Group1 stores an ID below 12 as 12, and Group3 stores
				// 5 when the field holds 7. The result then reads back consistently.
				group.ID = group.ID;
				group.SrcNode =  group.SrcNode;
				group.DstNode = group.DstNode;
				return group.CobId;
			}

			/// <summary>
			/// Returns StartValue plus the position of the matching text, or -1 when there is no
			/// converter or no match. For example, Group3's second text gives 1 + 5 = 6.
			/// </summary>
			private static int GetIdValue(IMessageGroup grp, string value)
			{
				TypeConverter conv = grp.GetIdConverter();
				if (conv == null)
				{
					return -1;
				}
			
				ICollection textCollection = conv.GetStandardValues();
				IEnumerator enumerator = textCollection.GetEnumerator();

				// The count and MoveNext are both checked, so the loop stops at whichever runs out
				// first.
				for (int i = 0; i < textCollection.Count && enumerator.MoveNext(); i++)
				{
					if ((string)enumerator.Current == value)
						return (i + grp.StartValue);
				}
				return -1;
			}

			/// <summary>
			/// Accepts either a display text from the ID converter or a plain number.
			/// </summary>
			public static int SetID(int cid, string value)
			{
				IMessageGroup group = CreateGroup(cid);

				if (group == null)
					return cid;

				int id = GetIdValue(group, value);
				// Non-numeric text that matches no entry makes Convert.ToInt32 throw
				// FormatException.
				if (id == -1)
					id = Convert.ToInt32(value);
				group.ID = id;
				return group.CobId;
			}

			/// <summary>
			/// The group's own setter decides whether the value is applied, ignored or masked; the
			/// possibly changed COB-ID is returned.
			/// </summary>
			public static int SetSrcNode(int cid, int value)
			{
				IMessageGroup group = CreateGroup(cid);

				if (group == null)
					return cid;
				group.SrcNode = value;
				return group.CobId;
			}

			/// <summary>
			/// For groups or message IDs without a destination field, the COB-ID comes back
			/// unchanged.
			/// </summary>
			public static int SetDstNode(int cid, int value)
			{
				IMessageGroup group = CreateGroup(cid);

				if (group == null)
					return cid;
				group.DstNode =  value;
				return group.CobId;
			}

			/// <summary>
			/// The converter depends on the COB-ID's group, and for group 2 on its message ID, so
			/// callers ask again after changing it.
			/// </summary>
			public static TypeConverter GetIdConverter(int cid)
			{
				IMessageGroup group = CreateGroup(cid);
				if (group == null)
					return null;
				return group.GetIdConverter();
			}

			public static TypeConverter GetSrcIdConverter(int cid)
			{
				IMessageGroup group = CreateGroup(cid);
				if (group == null)
					return null;
				return group.GetSrcIdConverter();
			}
			public static TypeConverter GetDstIdConverter(int cid)
			{
				IMessageGroup group = CreateGroup(cid);
				if (group == null)
					return null;
				return group.GetDstIdConverter();
			}

			public static TypeConverter GetGroupConverter()
			{
				return new GroupConverter();
			}

			/// <summary>
			/// Reflects the group class; for group 2 it depends on the message ID bits.
			/// </summary>
			public static bool ImplementsDestinationId(int cid)
			{
				IMessageGroup group = CreateGroup(cid);
				if (group == null)
					return false;
				return group.ImplementsDestinationId;
			}

			public static bool ImplementsSourceId(int cid)
			{
				IMessageGroup group = CreateGroup(cid);
				if (group == null)
					return false;
				return group.ImplementsSourceId;
			}
			#endregion							
		}

		/// <summary>
		/// Group3メッセージのサービスコードを表します。
		/// </summary>
		public enum ServiceCode
		{
			/// <summary>
			/// Compared with the low 7 bits of data byte 1 in Group3.
			/// </summary>
			Error = 0x14,
			Open = 0x4b,
			Close = 0x4c,
		}

		/// <summary>
		/// The underlying CAN frame; also returned as CommPackage.
		/// </summary>
		private CanComm.ICanPackage package;
		private IMessageGroup group;
		private ISubProtocol subProtocol;
		/// <summary>
		/// First FragmentationProtocol found in the sub-protocol chain when this package starts a
		/// fragmented stream; null otherwise.
		/// </summary>
		private FragmentationProtocol fragmentationProtocol;
		/// <summary>
		/// Count of the last accepted fragment or acknowledgement; the first fragment's count is 0,
		/// which matches this start value.
		/// </summary>
		private int fragmentCount = 0;
		/// <summary>
		/// Time of the last accepted segment, used for the 2000 ms timeout. It starts at
		/// construction, so the first wait is measured from the first fragment.
		/// </summary>
		private DateTime lastPackageTime = DateTime.Now;

		/// <summary>
		/// Walks to the deepest layer of the sub-protocol chain, which the service-description
		/// checks inspect.
		/// </summary>
		public ISubProtocol InnerProtocol
		{
			get
			{
				if (subProtocol == null)
					return null;
				ISubProtocol sub = subProtocol;
				while(sub.SubProtocol != null)
					sub = sub.SubProtocol;
				return sub;
			}
		}

		/// <summary>
		/// Set on a follow-up package when another package accepts it into its stream; a non-null
		/// value makes CreateServiceDescription treat it as a fragment.
		/// </summary>
		private CommBase.Protocol.IStream stream = null;
		/// <summary>
		/// Follow-up packages accepted by StreamSegment, in arrival order; it starts empty rather
		/// than null.
		/// </summary>
		private CommBase.Protocol.IPackage[] packages = new CommBase.Protocol.IPackage[0];
		/// <summary>
		/// Set once a Last fragment has been accepted; a later zero-status Ack then completes the
		/// stream.
		/// </summary>
		private bool lastAckPending = false;
		/// <summary>
		/// Stays Complete unless the constructor finds a first fragment.
		/// </summary>
		private Status status = Status.Complete;
		/// <summary>
		/// GroupFactory holds no state, so one shared instance serves every package.
		/// </summary>
		private static GroupFactory groupFactory = new GroupFactory();

		/// <summary>
		/// Milliseconds allowed between accepted segments before status becomes Timeover.
		/// </summary>
		private const int Timeout = 2000;

		/// <summary>
		/// The group must exist before ExplicitMessagingProtocol.Check runs, since the check
		/// receives this package.
		/// </summary>
		public DeviceNetPackage(CanComm.ICanPackage package)
		{
			this.package = package;
			group = groupFactory.Create(package);
			if (ExplicitMessagingProtocol.Check(this))
			{
				subProtocol = new ExplicitMessagingProtocol(this);
			}

			if (subProtocol == null)
				return;

			ISubProtocol it = subProtocol;

			// Search the chain for the fragmentation layer, if any.
			while(it != null && !(it is FragmentationProtocol))
			{
				it = it.SubProtocol;
			}
			if (it == null)
				return;
			this.fragmentationProtocol =(FragmentationProtocol)it;
			// Only a first fragment opens a stream; middle, last and ack fragments leave status at
			// Complete.
			if (this.fragmentationProtocol.Type != FragmentationProtocol.Fragment.First)
				return;

			// A first fragment with count 63 leaves status at Complete.
			if (this.fragmentationProtocol.Count == 63)
				return;

			// The first fragment must carry count 0 to start a pending stream; any other count
			// marks it as an error.
			if (this.fragmentationProtocol.Count != 0)
			{
				this.status = Status.Error;
			}
			else
				this.status = Status.Pending;
		}

		/// <summary>
		/// メッセージの内容によって、IServiceDescriptionを生成して返す。
		/// 内容からIServiceDescriptionを生成できなかった場合は、nullを返す。
		/// </summary>
		/// <returns>サービス層を表したIServiceDescriptionオブジェクト</returns>
		public IServiceDescription CreateServiceDescription()
		{
			// A package that belongs to another package's stream is described as fragment data or
			// a fragment acknowledgement. Otherwise the checks below run in order and the first
			// match wins, so the order sets the priority.
			if ( Stream != null)
			{
				ISubProtocol sub = subProtocol;
				while (sub != null && !(sub is FragmentationProtocol))
					sub = sub.SubProtocol;
				if (sub is FragmentationProtocol && ((FragmentationProtocol)sub).Type == FragmentationProtocol.Fragment.Ack)
					return new FragmentAck(this, (FragmentationProtocol)sub);
				else
					return new FragmentData(this, InnerProtocol);
			}
			else if (Allocate_MSCS_Request.Check(this, InnerProtocol))
				return new Allocate_MSCS_Request(this, InnerProtocol);
			else if (Success_Allocate_MSCS_Request.Check(this, InnerProtocol))
				return new Success_Allocate_MSCS_Request(this, InnerProtocol);
			else if (Release_MSCS_Request.Check(this))
				return new Release_MSCS_Request(this);
			else if (Success_Release_MSCS_Request.Check(this, InnerProtocol))
				return new Success_Release_MSCS_Request(this, InnerProtocol);
			else if (ErrorResponse.Check(this, InnerProtocol))
				return new ErrorResponse(this, InnerProtocol);
			else if (ExplicitInvokeService.Check(this, InnerProtocol))
				return new ExplicitInvokeService(this, InnerProtocol);
			else if (ServiceResponse.Check(this, InnerProtocol))
				return new ServiceResponse(this, InnerProtocol);

			// Null when no known service matches; GetFields and Description pass this on as null.
			return null;
		}

		#region IDeviceNetPackage メンバ

		public int DstNode
		{
			get
			{
				return group.DstNode;
			}
		}

		public int Group
		{
			get
			{
				return group.Group;
			}
		}

		public int ID
		{
			get
			{
				return group.ID;
			}
		}

		public string IDText
		{
			get
			{
				return group.IDText;
			}
		}

		public ISubProtocol SubProtocol
		{
			get
			{
				return subProtocol;
			}
		}

		/// <summary>
		/// A new description object is built on every read.
		/// </summary>
		public IServiceDescription Service
		{
			get
			{
				return CreateServiceDescription();
			}
		}

		#endregion

		#region IPackage メンバ

		/// <summary>
		/// Delegates to the service description, so the result depends on the same ordered checks.
		/// </summary>
		public IField[] GetFields()
		{
			IServiceDescription sd = CreateServiceDescription();
			if (sd != null)
				return sd.GetFields();
			else
				return null;
		}

		public CommBase.Protocol.IStream Stream
		{
			get
			{
				return stream;
			}
		}

		/// <summary>
		/// The group's source MAC; -1 for groups or message IDs without one.
		/// </summary>
		public int Node
		{
			get
			{
				return group.SrcNode;
			}
		}

		public string Description
		{
			get
			{
				IServiceDescription sd = CreateServiceDescription();
				return sd != null ? sd.Description : null;
			}
		}

		public string Object
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// A new property bag wraps this package on each read.
		/// </summary>
		public object Properties
		{
			get
			{
				return new PackagePropertyBag(this);
			}
		}

		#endregion

		#region ICommPackage メンバ

		public CommBase.ICommPackage CommPackage
		{
			get
			{
				return package;
			}
		}

		#endregion

		#region IStream メンバ

		/// <summary>
		/// Grows the array by one on each call. Arrays handed out earlier by GetPackages do not see
		/// later additions.
		/// </summary>
		private void AddPackage(CommBase.Protocol.IPackage package)
		{
			CommBase.Protocol.IPackage[] tmp = new CommBase.Protocol.IPackage[packages.Length + 1];

			packages.CopyTo(tmp, 0);
			tmp[tmp.Length - 1] = package;
			packages = tmp;
		}

		/// <summary>
		/// Called on the package that opened the stream, with the next CAN frame. It returns the
		/// frame's DeviceNetPackage if it continues the fragment sequence, otherwise null, and
		/// updates status on the way.
		/// </summary>
		public CommBase.Protocol.IPackage StreamSegment(CommBase.ICommPackage canPackage, out CommBase.Protocol.IError[] error)
		{
			error = null;
			// The incoming frame's DeviceNet package is read through the CAN package's DeviceNet
			// property.
			DeviceNetPackage pkg = ((CanComm.ICanPackage)canPackage).DeviceNet as DeviceNetPackage;

			// If this chain rejects the frame, or the frame has no sub-protocol, it is not part of
			// the stream. Status changes only when more than 2000 ms have passed since the last
			// accepted segment.
			if ((SubProtocol != null && ! SubProtocol.StreamSegment(canPackage as CanComm.ICanPackage))
				|| pkg.SubProtocol == null)
			{
				if ((DateTime.Now - lastPackageTime) > new TimeSpan(0, 0, 0, 0, Timeout))
					status = Status.Timeover;
				return null;
			}
			else if (fragmentationProtocol == null)
			{
				// Without a fragmentation layer, there is nothing to reassemble.
				status = Status.Complete;
				return null;
			}

			// Find the incoming frame's fragmentation layer, the same way the constructor does.
			ISubProtocol sub = pkg.SubProtocol;
			while (sub != null && !(sub is FragmentationProtocol))
				sub = sub.SubProtocol;
			if (sub == null)
			{
				if ((DateTime.Now - lastPackageTime) > new TimeSpan(0, 0, 0, 0, Timeout))
					this.status = Status.Timeover;
				return null;
			}
			FragmentationProtocol now = (FragmentationProtocol)sub;
			// An Ack must repeat the last count. A Middle or Last must carry the next count modulo
			// 64, so after 63 the next is 0. For example, First 0, Ack 0, Middle 1, Ack 1, Last 2,
			// Ack 2.
			if ( (now.Type == FragmentationProtocol.Fragment.Ack && now.Count == fragmentCount)
				|| ((now.Type == FragmentationProtocol.Fragment.Middle || now.Type == FragmentationProtocol.Fragment.Last)
					&& now.Count == ((fragmentCount + 1) % 64)))
			{
				fragmentCount = now.Count;
				// Marks the accepted package as part of this stream before it is stored.
				pkg.stream = this;
				AddPackage(pkg);
				// A Last fragment only arms completion; the stream is Complete once a later Ack
				// arrives with status 0.
				if (! lastAckPending && now.Type == FragmentationProtocol.Fragment.Last)
					lastAckPending = true;
				else if (now.Type == FragmentationProtocol.Fragment.Ack)
				{
					// A non-zero ack status ends the stream in Error, even if the Last fragment
					// was already seen.
					if (now.AckStatus != 0)
						this.status = Status.Error;
					else if (lastAckPending)
						this.status = Status.Complete;
				}

				// Only accepted segments restart the timeout.
				lastPackageTime = DateTime.Now;
				return pkg;
			}
			else
			{
				// A count or type out of sequence ends the stream in Error.
				this.status = Status.Error;
				return null;
			}
		}

		/// <summary>
		/// Returns the field array itself, without copying it.
		/// </summary>
		public CommBase.Protocol.IPackage[] GetPackages()
		{
			return packages;
		}

		/// <summary>
		/// Number of follow-up packages accepted so far, not counting this first package.
		/// </summary>
		public int PackageCount { get => packages.Length; }

		public Status Status
		{
			get
			{
				return status;
			}
		}
		#endregion
	}
}
