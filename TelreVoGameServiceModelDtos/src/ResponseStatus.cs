/*
 * An error status with a code, a message, a stack trace and a list of field errors.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
	[Serializable]
	public class ResponseStatus
	{
		public ResponseStatus() {}

		public ResponseStatus(string errorCode)
		{
			ErrorCode = errorCode;
		}

		/// <summary>
		/// Chains to the one-argument constructor, so ErrorCode is set before Message. Errors stays
		/// null.
		/// </summary>
		public ResponseStatus(string errorCode, string message)
			: this(errorCode)
		{
			Message = message;
		}

		public string ErrorCode { get; set; }

		public string Message { get; set; }

		public string StackTrace { get; set; }

		public List<ResponseError> Errors { get; set; }
	}
}
