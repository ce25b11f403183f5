// Stand-in for the GlobalLine data service client, an outside package that can't be had. The
// login service address is a file: URI of a folder that holds camdata.xml, or a file path is
// given. The login context, interface module, user, password, proxy and debug mode are accepted
// and unused: the stand-in has no system to sign in to.
using System;
using System.IO;
using System.Net;

namespace IXVANOR.Cam.DataService.IXVANORGlobalLine
{
    public class CamDataServiceClient : CamDataServiceStandIn
    {
        public CamDataServiceClient(string loginServiceAddress, object loginContext, string interfaceModule,
            string username, string password, IWebProxy proxy, bool debugMode)
            : base(Path.Combine(new Uri(loginServiceAddress).LocalPath, "camdata.xml"))
        {
        }

        public CamDataServiceClient(string filePath, string username, string password, bool debugMode)
            : base(filePath)
        {
        }
    }
}
