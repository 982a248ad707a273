/*
 * Builds a GetWolState request on RemoteWakeUpMdaService with no arguments.
 */
namespace SOLLEVO.MDA.Communication.MdaMessage
{
    public class GetWolStateRequest : MdaRequest
    {
        public GetWolStateRequest() : base("RemoteWakeUpMdaService", "GetWolState")
        {
        }
    }
}
