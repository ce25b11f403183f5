/*
 * Sets the inherited DataService to a TDMV4 client, built either from an ini file with master,
 * target and solid converter system ids, or from a single file path; the wrapper receives a
 * delegate that builds the client.
 */
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.Cam.DataService.TDMV4;
namespace IXVANOR.CamData.Repository
{
    public class CamDataRepositoryV4 : CamDataRepository
    {
        public CamDataRepositoryV4(string iniFilePathName, string masterSystemId, string targetSystemId, string solidConverterSystemId, bool debugMode)
        {
            this.DataService = new CamDataServiceClientWrapper(() => new CamDataServiceClient(iniFilePathName, masterSystemId, targetSystemId, solidConverterSystemId, debugMode));
        }

        public CamDataRepositoryV4(string filePath, bool debugMode)
        {
            this.DataService = new CamDataServiceClientWrapper(() => new CamDataServiceClient(filePath, debugMode));
        }
    }
}
