/*
 * Error or warning record attached to a tree node: a message id plus up to two arguments. Message
 * looks up the format string for the id and fills {0} and {1} with the two arguments.
 */
using System;
using System.Resources;

namespace Eds.DeviceNet.Reader {
	public class ChkMsg {
		public ChkMsg(MsgId id, string msg1, string msg2) {
			this.id = id;
			this.msg1 = msg1;
			this.msg2 = msg2;
		}

		public string Message {
			get {
				return string.Format(messages[(int)id], msg1, msg2);
			}
		}

		public MsgId Id {
			get {
				return id;
			}
		}

		/// <summary>
		/// Arguments may be null; string.Format renders a null argument as empty text.
		/// </summary>
		private MsgId id;
		private string msg1;
		private string msg2;

		/// <summary>
		/// Each member's numeric value is its index into messages, so members and strings must stay
		/// in the same order; adding an id means inserting its string at the same position.
		/// </summary>
		public enum MsgId {
			None = 0,
			Exception,
			UnknownType,
			Unexpected,
			Expecting,
			ExpectingInt,
			ExpectingFloat,
			ExpectingXInt,
			ExpectingString,
			ExpectingStringLen,
			ExpectingStringInternational,
			ExpectingDate,
			ExpectingTime,
			ExpectingLangCode,
			ExpectingStrgStruct,
			ExpectingCharSet,
			ExpectingChar,
			ExpectingStruct,
			ExpectingValue,
			ExpectingEnum,
			WrongNumberEles,
			WrongEnumCount,
			WrongParamCount,
			IndexOrder,
			IndexAscending,
			UniqueName
		}

		/// <summary>
		/// Resource strings are fetched once, when the type is first used. Exception maps to a bare
		/// "{0}", so its Message is msg1 unchanged, which is how MyAST.SetWarning passes free text
		/// through.
		/// </summary>
		private static string[] messages = new string[] {
			null,									// Nothing
			"{0}",                                  // Gets msg1 as a compiler error
			RM.GetString("msg.unknownDataType"),                       // Unknown Datatype
			RM.GetString("msg.unexpectedElement"),						// Unexpected Element found
			RM.GetString("msg.missingElement"),							// Expecting Element"
			RM.GetString("msg.expectingValueOfType"),
			RM.GetString("msg.expectingValueOfTypeFLOAT"),
			RM.GetString("msg.expectingValueOfTypeBINTorXINT"),
			RM.GetString("msg.expectingValueOfTypeSTRING"),
			RM.GetString("msg.actualLengthOfStringDiffersFromSpecification"),
			RM.GetString("msg.expectingValueOfTypeSTRINGI"),
			RM.GetString("msg.expectingValueOfTypeDATE"),
			RM.GetString("msg.expectingValueOfTypeTIME_OF_DAY"),
			RM.GetString("msg.expectingLanguageCodeAsStringWith3Characters"),
			RM.GetString("msg.expectingValues"),
			RM.GetString("msg.expectingValuesRanging"),
			RM.GetString("msg.unexpectedCharacter"),
			RM.GetString("msg.missingElementsOfSTRUCT"),
			RM.GetString("msg.missingValueForEntry"),
			RM.GetString("msg.enumsCanOnlyBeSpecifiedForNumericDataTypes"),
			RM.GetString("msg.wrongNumberOfElements"),
			RM.GetString("msg.theNumberOfENUMStringsForIsWrongExpectingStrings"),
			RM.GetString("msg.foundWrongNumberOfParamEntries"),
			RM.GetString("msg.theIndexNumberMustStartAtOneAndIncrementByOne"),
			RM.GetString("msg.indicesMustBeInAscendingOrder"),
			RM.GetString("msg.identifierIsNotUnique")
		};
	}
}
