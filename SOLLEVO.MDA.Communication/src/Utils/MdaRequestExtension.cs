/*
 * Lets a request send itself through the shared MdaClient instance, so GetInstance's rule that
 * Init has run applies to every call. The plain overload can turn failures into a null response.
 * The typed overloads unpack ReturnValue with GetReturnValue, which throws unless the code is Ok.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using SOLLEVO.MDA.Communication.MdaClient;
using SOLLEVO.MDA.Communication.MdaMessage;

namespace SOLLEVO.MDA.Communication.Utils
{
    public static class MdaRequestExtension
    {
        public static async Task<MdaResponse> Request([NotNull] this MdaRequest mdaRequest, bool isIgnoreException = false)
        {
            if (mdaRequest == null) throw new ArgumentNullException(nameof(mdaRequest));
            try
            {
                return await MdaClient.MdaClient.GetInstance().Request(mdaRequest);
            }
            catch (Exception)
            {
                // With isIgnoreException, any failure, including a missing Init, yields null
                // instead of an exception.
                if (isIgnoreException) return null;
                throw;
            }
        }

        public static async Task<TReturnValue> Request<TReturnValue>([NotNull] this MdaRequest mdaRequest)
        {
            if (mdaRequest == null) throw new ArgumentNullException(nameof(mdaRequest));
            // Exceptions pass through, and a non-Ok code throws from GetReturnValue.
            var response = await Request(mdaRequest);
            return response.GetReturnValue<TReturnValue>();
        }

        public static async Task<TReturnValue> Request<TReturnValue>([NotNull] this MdaRequest mdaRequest,
            TReturnValue defaultReturnValue)
        {
            if (mdaRequest == null) throw new ArgumentNullException(nameof(mdaRequest));
            try
            {
                var response = await Request(mdaRequest);
                return response.GetReturnValue<TReturnValue>();
            }
            catch (Exception)
            {
                // Any exception from sending, from a non-Ok code or from the cast returns the
                // caller's default.
                return defaultReturnValue;
            }
        }
    }
}
