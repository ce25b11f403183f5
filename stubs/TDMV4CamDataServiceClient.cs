// Stand-in for the V4 data service client, an outside package that can't be had. It reads the
// data file given as the ini file or as the file path. The system ids and the debug mode are
// accepted and unused: the stand-in has no system to sign in to.
namespace IXVANOR.Cam.DataService.TDMV4
{
    public class CamDataServiceClient : CamDataServiceStandIn
    {
        public CamDataServiceClient(string iniFilePathName, string masterSystemId, string targetSystemId,
            string solidConverterSystemId, bool debugMode)
            : base(iniFilePathName)
        {
        }

        public CamDataServiceClient(string filePath, bool debugMode)
            : base(filePath)
        {
        }
    }
}
