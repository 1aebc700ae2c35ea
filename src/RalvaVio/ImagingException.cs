using System;
using System.Runtime.Serialization;

namespace RalvaVio
{
    [Serializable]	
	public class ImagingException : Exception
	{	
		/// <summary>
		/// Zero means no numeric code was supplied, as in the string-only and deserializing
		/// constructors.
		/// </summary>
		private int m_iErrorCode;

		/// <summary>
		/// The code field is not read back from the serialization info, so ErrorCode is always zero
		/// after deserializing.
		/// </summary>
		protected ImagingException(SerializationInfo si ,StreamingContext sc):base(si,sc)
		{
			m_iErrorCode = 0;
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
