/*
 * Builds a SetWolState request on RemoteWakeUpMdaService whose single argument is the given flag.
 */
namespace SOLLEVO.MDA.Communication.MdaMessage
{
    public class SetWolStateRequest : MdaRequest
    {
        public SetWolStateRequest(bool isWolState) : base("RemoteWakeUpMdaService", "SetWolState", isWolState)
        {
        }
    }
}
