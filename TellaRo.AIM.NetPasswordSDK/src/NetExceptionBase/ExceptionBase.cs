using System;

namespace TellaRo.AIM.NetPasswordSDK.NetExceptionBase
{
	/// <summary>
	/// Base of every SDK exception: the reason (also the Message), where it was raised (Source)
	/// and a code pair, -1 where none applies.
	/// </summary>
	public class ExceptionBase : Exception
	{
		protected string m_Reason;
		protected int m_Code;
		protected int m_CodeEx;

		public ExceptionBase(string source, string reason, int code, int codeEx) : base(reason)
		{
			Source = source;
			m_Reason = reason;
			m_Code = code;
			m_CodeEx = codeEx;
		}

		public ExceptionBase(Exception innerException, string reason, int code, int codeEx) : base(reason, innerException)
		{
			m_Reason = reason;
			m_Code = code;
			m_CodeEx = codeEx;
		}

		public string Reason
		{
			get { return m_Reason; }
		}

		public int Code
		{
			get { return m_Code; }
		}

		public int CodeEx
		{
			get { return m_CodeEx; }
		}
	}
}
