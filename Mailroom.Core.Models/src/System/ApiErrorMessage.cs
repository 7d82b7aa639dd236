/*
 * Carries one error code, severity and message; the exception constructor flattens an exception
 * into that shape.
 */
using System;
using System.Net.Http;

namespace Mailroom.Core.Models.System
{
	public class ApiErrorMessage
	{
		public ApiErrorMessage()
		{
		}

		public ApiErrorMessage(Exception ex)
		{
			string message = ex.Message;
			// Only one level of InnerException is appended and deeper ones are dropped. Example:
			// outer "A" and inner "B" give "A inner:[ B ]".
			if (ex.InnerException != null)
			{
				message = message + " inner:[ " + ex.InnerException.Message + " ]";
			}
		
			// Every exception maps to code 1 with Error severity.
			this.errorCode = 1;
			this.errorMessage = message;
			this.errorSeverity = ApiResultErrorSeverity.Error;
		}


		public int errorCode { get; set; }
		public ApiResultErrorSeverity errorSeverity { get; set; }
		public string errorMessage { get; set; }
	}

	public enum ApiResultErrorSeverity
	{
		Info = 1,
		Error = 2,
		Success = 3,
		Critical = 4,
		Warning = 5,
		Cancel = 6
	}

}
