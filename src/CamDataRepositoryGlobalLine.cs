/*
 * Sets the inherited DataService to a GlobalLine client, built either from a login service address
 * with credentials and an optional proxy, or from a file path with credentials. Each constructor
 * gives the wrapper a delegate that builds the client from the captured arguments.
 */
using System;
using System.Net;

using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.Cam.DataService.IXVANORGlobalLine;
namespace IXVANOR.CamData.Repository
{
    public class CamDataRepositoryGlobalLine : CamDataRepository
	{
		public CamDataRepositoryGlobalLine(string loginServiceAddress, string interfaceModule, string username, string password, bool debugMode, string proxyModeValue, string proxyAddress,string proxyUsername,string proxyPassword,string proxyDomain)
		{
			if (loginServiceAddress.EndsWith("/services", StringComparison.OrdinalIgnoreCase))
			{
				loginServiceAddress = loginServiceAddress.Remove(loginServiceAddress.IndexOf("/services",StringComparison.OrdinalIgnoreCase));
			}
			if (loginServiceAddress.EndsWith("/services/", StringComparison.OrdinalIgnoreCase))
			{
				loginServiceAddress = loginServiceAddress.Remove(loginServiceAddress.IndexOf("/services/",StringComparison.OrdinalIgnoreCase));
			}
            // The proxy is resolved once here, and this single instance is captured by the
            // delegate below.
            IWebProxy proxy = CamDataRepository.GetProxy(proxyModeValue, proxyAddress, proxyUsername, proxyPassword, proxyDomain);
            this.DataService = new CamDataServiceClientWrapper(() => new CamDataServiceClient(loginServiceAddress, null, interfaceModule, username, password,proxy, debugMode));
		}
		
		public CamDataRepositoryGlobalLine(string filePath, string username, string password, bool debugMode)
		{
            this.DataService = new CamDataServiceClientWrapper(() => new CamDataServiceClient(filePath, username, password, debugMode));
		}
	}
}
