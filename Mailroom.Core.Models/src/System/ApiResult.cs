/*
 * Wraps a response payload with a status and a list of error messages. Status defaults to NotOk.
 * The data constructor sets Ok and the exception constructor sets Error, while the message and
 * response constructors leave NotOk.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Mailroom.Core.Models.System
{
	public class ApiResult<T>
	{

		public ApiResult()
		{
			apiErrorMessages = new List<ApiErrorMessage>();
		}

		/// <summary>
		/// The message list still exists here because the field initializer created it, so it is
		/// empty, not null.
		/// </summary>
		public ApiResult(T objData)
		{
			this.apiResultStatus = ApiResultSatus.Ok;
			this.Data = objData;
		}



		public ApiResult(Exception ex)
		{
			apiErrorMessages = new List<ApiErrorMessage>();
			this.apiResultStatus = ApiResultSatus.Error;
			apiErrorMessages.Add(new ApiErrorMessage(ex));
		}

		/// <summary>
		/// Status stays NotOk here, even when the severity is Info or Success.
		/// </summary>
		public ApiResult(String message,ApiResultErrorSeverity? apiResultErrorSeverity)
		{

			apiErrorMessages = new List<ApiErrorMessage>();
			// A null severity falls back to Info, and the code is always 1.
			apiErrorMessages.Add(new ApiErrorMessage(){errorCode=1, errorMessage=message,
				errorSeverity=apiResultErrorSeverity ?? ApiResultErrorSeverity.Info});
		}

        /// <summary>
        /// Relies on the field initializer for the list; the reason phrase becomes a code 1 Error
        /// message.
        /// </summary>
        public ApiResult(HttpResponseMessage response)
        {
            apiErrorMessages.Add(new ApiErrorMessage() { errorCode = 1, errorMessage = response.ReasonPhrase.ToString(),errorSeverity=ApiResultErrorSeverity.Error });
        }

        public T Data { get; set; }
		
		/// <summary>
		/// This initializer runs before every constructor body, so the list exists even in
		/// constructors that never assign it.
		/// </summary>
		public List<ApiErrorMessage> apiErrorMessages = new List<ApiErrorMessage>();
		public ApiResultSatus apiResultStatus { get; set; } = ApiResultSatus.NotOk;

	}

	public enum ApiResultSatus
	{
		Ok = 1,
		NotOk = 2,
		Error = 3
	}
}
