using System;
using System.Runtime.Serialization;

namespace RalvaVio
{
    [Serializable]	
	public class ImagingException : Exception
	{	
		/// <summary>
		/// Zero means no numeric code was supplied, as in the string-only constructors.
		/// </summary>
		private int m_iErrorCode;

		/// <summary>
		/// Reads back the code that GetObjectData writes.
		/// </summary>
		protected ImagingException(SerializationInfo si ,StreamingContext sc):base(si,sc)
		{
			m_iErrorCode = si.GetInt32("ErrorCode");
		}

		/// <summary>
		/// Writes the code beside the base data, so it crosses serialization and application domains.
		/// </summary>
		public override void GetObjectData(SerializationInfo si, StreamingContext sc)
		{
			base.GetObjectData(si, sc);
			si.AddValue("ErrorCode", m_iErrorCode);
		}

		/// <summary>
		/// The message is an empty string here; the code carries the meaning.
		/// </summary>
		public ImagingException(int code, Exception e):base("", e)
		{
			m_iErrorCode = code;
		}

		public ImagingException(int code):base()
		{
			m_iErrorCode = code;
		}

		public ImagingException(String s, Exception e):base(s, e)
		{
			m_iErrorCode = 0;
		}

		public ImagingException(String s):base(s)
		{
			m_iErrorCode = 0;
		}

		public ImagingException():base()
		{
			m_iErrorCode = 0;
		}
		

		// Properties
		public int ErrorCode
		{
			get
			{
				return m_iErrorCode;
			}
		}
	}
}
