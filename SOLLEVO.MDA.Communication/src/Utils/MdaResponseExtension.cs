/*
 * Unwraps a response: any code other than Ok (200) throws an Exception carrying the server's
 * message, and otherwise ReturnValue is cast directly to TResult.
 */
using System;
using JetBrains.Annotations;
using SOLLEVO.MDA.Communication.MdaMessage;

namespace SOLLEVO.MDA.Communication.Utils
{
    public static class MdaResponseExtension
    {
        public static TResult GetReturnValue<TResult>([NotNull] this MdaResponse mdaResponse)
        {
            if (mdaResponse == null) throw new ArgumentNullException(nameof(mdaResponse));
            if (mdaResponse.ReturnCode != (int)MdaReturnCode.Ok) throw new Exception(mdaResponse.Message);
            return (TResult)mdaResponse.ReturnValue;
        }
    }
}
