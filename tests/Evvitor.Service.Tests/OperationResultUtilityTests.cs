/*
 * Checks the status code GetObjectResult picks per result type: Success, CallBackRedirect and ack
 * give 202, Authentication_Failed gives 401, and Unexpected_Error, Error and error give 500.
 */
using Evvitor.Service.Core.Connector;
using Evvitor.Service.Core.EvvitorApi;
using Xunit;
using static Evvitor.Service.Core.EvvitorApi.OperationResult;

namespace Evvitor.Service.Tests
{
    public class OperationResultUtilityTests
    {
        [Theory]
        [InlineData(OperationResultType.Success, 202)]
        [InlineData(OperationResultType.CallBackRedirect, 202)]
        [InlineData(OperationResultType.ack, 202)]
        [InlineData(OperationResultType.Unexpected_Error, 500)]
        [InlineData(OperationResultType.Authentication_Failed, 401)]
        [InlineData(OperationResultType.Error, 500)]
        [InlineData(OperationResultType.error, 500)]
        public void HandledEventsAnswer202AndFailedOnes500(OperationResultType type, int statusCode)
        {
            // Only Type is set, so the status comes from it alone.
            var result = new OperationResult { Type = type }.GetObjectResult();
            Assert.Equal(statusCode, result.StatusCode);
        }
    }
}
