/*
 * Subindex entry for a DCF, holding the same four DCF strings as DcfObjectInfo, filled by
 * DcfSubindexInfoReader; unlike DcfObjectInfo, it does not override the value getters.
 */
using Command;

namespace Eds.ObjDir
{
	/// <summary>
	/// Summary description for DcfSubindexInfo.
	/// </summary>
    public class DcfSubindexInfo : SubindexInfo
	{
		#region Private member

		/// <summary>
		/// Null until DcfSubindexInfoReader finds the matching key; the setters skip assignment
		/// when the value is unchanged.
		/// </summary>
		private string parameterValue;
		private string uploadFile;
		private string downloadFile;
		private string denotation;

		#endregion

		//-------------------------------------------------------------------------------------------
		#region Constructor

        public DcfSubindexInfo(ICommandProcessor cp, byte subindex) : base(cp, subindex)
		{
		}

		#endregion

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

	}
}
