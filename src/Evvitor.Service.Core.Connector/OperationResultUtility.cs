/*
 * Turns an OperationResult into an MVC ObjectResult whose body is the result itself and whose HTTP
 * status comes from the result's Type.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Evvitor.Service.Core.EvvitorApi;

namespace Evvitor.Service.Core.Connector
{
    public static class OperationResultUtility
    {
        /// <summary>
        /// An extension method, so callers write result.GetObjectResult(); the status is computed
        /// once, while the ObjectResult is being built.
        /// </summary>
        public static ObjectResult GetObjectResult(this OperationResult operationResult)
        {
            return new ObjectResult(operationResult)
            {
                StatusCode = (int) GetHttpStatusCode()
            };

            // The local function captures operationResult from the enclosing method; a null
            // operationResult throws NullReferenceException here when its Type is read.
            HttpStatusCode GetHttpStatusCode()
            {
                switch (operationResult.Type)
                {
                    // Success, CallBackRedirect and ack (a handled event) map to 202 Accepted.
                    case OperationResult.OperationResultType.Success:
                    case OperationResult.OperationResultType.CallBackRedirect:
                    case OperationResult.OperationResultType.ack:
                        return HttpStatusCode.Accepted;
                    // Authentication_Failed becomes 401; every other type, Unexpected_Error
                    // included, becomes 500.
                    case OperationResult.OperationResultType.Authentication_Failed:
                        return HttpStatusCode.Unauthorized;
                    default:
                        return HttpStatusCode.InternalServerError;
                }
            }
        }
    }
}
