/*
 * Runs a password request end to end: GetInternalRequest finalizes the query and required
 * properties, PSDKCRequestsMgr.RunRequest executes it, and the response is wrapped in a
 * PSDKPassword.
 */
using System.Runtime.CompilerServices;
using TellaRo.AIM.NetPasswordSDK.Exceptions;
using TellaRo.AIM.NetPasswordSDK.Common.Exceptions;
using TellaRo.AIM.NetPasswordSDK.APPProtocol;
using TellaRo.AIM.NetPasswordSDK.Common;

namespace TellaRo.AIM.NetPasswordSDK
{
	public class PasswordSDK
	{
        public static PSDKPassword GetPassword(PSDKPasswordRequest passRequest)
        {
            PSDKPassword psdkPassword = null;
            try
            {
                 psdkPassword = new PSDKPassword(
                    PSDKCRequestsMgr.RunRequest(passRequest.GetInternalRequest())
                     );
            }
            catch (TellaRo.AIM.NetPasswordSDK.Common.Exceptions.PSDKCRequestFailedOnPasswordChange e)
            {

                // A password-change failure keeps its own type, with reason, code and CodeEx, so
                // callers can catch it apart from other errors.
                throw new PSDKRequestFailedOnPasswordChange(e, e.Reason, e.Code, e.CodeEx);
            
            }
            catch (TellaRo.AIM.NetPasswordSDK.NetExceptionBase.ExceptionBase netBaseExcep)
            {
                throw new PSDKException(netBaseExcep, netBaseExcep.Reason);
            }

            return psdkPassword;
        }
	}
}
