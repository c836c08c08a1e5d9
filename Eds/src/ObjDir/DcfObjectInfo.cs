/*
 * Object entry for a DCF that adds four strings read from DCF keys and makes the integer value
 * getters prefer the configured ParameterValue over the EDS DefaultValue.
 */
using Command;

namespace Eds.ObjDir
{
    public class DcfObjectInfo : ObjectInfo
	{
		#region Private member

		/// <summary>
		/// All four stay null when DcfObjectInfoReader finds no matching key.
		/// </summary>
		private string parameterValue;
		private string uploadFile;
		private string downloadFile;
		private string denotation;

		#endregion

		//-------------------------------------------------------------------------------------------
		#region Properties

		public string ParameterValue
		{
			get { return parameterValue; }
			set
			{
				if (parameterValue == value) return;;
				parameterValue = value;
			}
		}

		public string UploadFile
		{
			get { return uploadFile; }
			set
			{
				if (uploadFile == value) return;;
				uploadFile = value;
			}
		}

		public string DownloadFile
		{
			get { return downloadFile; }
			set
			{
				if (downloadFile == value) return;;
				downloadFile = value;
			}
		}

		public string Denotation
		{
			get { return denotation; }
			set
			{
				if (denotation == value) return;;
				denotation = value;
			}
		}
		
		#endregion

		// **************************************************************************************

		#region Constructor

		public DcfObjectInfo(ICommandProcessor cp, ushort objectID) : base(cp, objectID)
		{
		}

		#endregion

		#region Methode

		/// <summary>
		/// Any non-null parameterValue wins: whatever TextToInt32 returns for it is the result,
		/// with no retry on DefaultValue. Only a null parameterValue falls back to DefaultValue.
		/// </summary>
		public override bool GetValueInt32(int node, out int ret)
		{
			if (parameterValue != null)	return ObjectDirectory.TextToInt32(parameterValue, node, out ret);
			return ObjectDirectory.TextToInt32(DefaultValue, node, out ret);
		}

		/// <summary>
		/// Same choice as GetValueInt32, for unsigned values.
		/// </summary>
		public override bool GetValueUInt32(int node, out uint ret)
		{
			if (parameterValue != null)	return ObjectDirectory.TextToUInt32(parameterValue, node, out ret);
			return ObjectDirectory.TextToUInt32(DefaultValue, node, out ret);
		}

		#endregion

	}
}
