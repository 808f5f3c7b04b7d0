/*
 * Shape of an operation's reply: a message, error entries, how the message is to be shown, and an
 * outcome type.
 */
using System.Collections.Generic;

namespace Evvitor.Service.Core.EvvitorApi
{
    public class OperationResult
    {
        public IEnumerable<OperationError> Data { get; set; }
        public string Message { get; set; }
        public OperationResultOutput Output { get; set; }
        public OperationResultType Type { get; set; }

        public class OperationError
        {
            public string Error { get; set; }
        }

        public enum OperationResultOutput
        {
            Volatile,
            Permanent,
            Dialog,
            Inline
        }

        /// <summary>
        /// Critical through Success are 0 to 3. Numbering then restarts at 10, so UnAuthorized is
        /// 10 and error is 15.
        /// </summary>
        public enum OperationResultType
        {
            Critical,
            Error,
            Warning,
            Success,
            UnAuthorized = 10,
            Unexpected_Error,
            Authentication_Failed,
            /// <summary>
            /// The event was handled; the platform may call back.
            /// </summary>
            CallBackRedirect,
            /// <summary>
            /// The event was handled (acknowledged).
            /// </summary>
            ack,
            /// <summary>
            /// Differs from Error only in case and value, 15 against 1.
            /// </summary>
            error
        }
    }
}
