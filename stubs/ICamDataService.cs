// Stand-in for the tool-management data service contracts, an outside package that can't be had.
// It holds only the members that this library calls or implements.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;
using IXVANOR.Mapping.Tool.DataContracts.Models;

namespace IXVANOR.Cam.DataService.Contracts
{
    public interface ICamDataService : IDisposable
    {
        bool IsConnected { get; }

        void Connect();

        bool IsToolAvailable(string toolId);

        Task<bool> IsToolAvailableAsync(string toolId);

        Tool GetTool(string toolId);

        Task<Tool> GetToolAsync(string toolId);

        Stream GetFilePackage(string toolId, MappingFileType? fileTypeFilter = null);

        Task<Stream> GetFilePackageAsync(string toolId, MappingFileType? fileTypeFilter = null);

        List<SolidConverterFileInfo> GetFileInfos(string assetId);

        Task<List<SolidConverterFileInfo>> GetFileInfosAsync(string assetId);

        List<Tool> GetTools(RequestFilter requestFilter);

        Task<List<Tool>> GetToolsAsync(RequestFilter requestFilter);

        MappedToolList GetMappedToolList(string toolListId);

        Task<MappedToolList> GetMappedToolListAsync(string toolListId);

        Tool GetToolMergedWithListMapping(string toolListId, int listPosition);

        Task<Tool> GetToolMergedWithListMappingAsync(string toolListId, int listPosition);

        bool ListExists(string toolListId);

        Task<bool> ListExistsAsync(string toolListId);

        ToolList GetToolList(string toolListId);

        Task<ToolList> GetToolListAsync(string toolListId);

        List<SimpleToolList> GetToolLists(string materialId = "", string machineId = "",
            string ncProgramId = "", string workpieceDescription = "", string toolListId = "");

        Task<List<SimpleToolList>> GetToolListsAsync(string materialId = "", string machineId = "",
            string ncProgramId = "", string workpieceDescription = "", string toolListId = "");

        bool TransferList(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries);

        Task<bool> TransferListAsync(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries);

        SystemInfo GetSystemData();

        Task<SystemInfo> GetSystemDataAsync();

        List<Machine> GetMachines();

        Task<List<Machine>> GetMachinesAsync();

        List<ToolState> GetToolStates(string toolId);

        Task<List<ToolState>> GetToolStatesAsync(string toolId);
    }

    public class RequestFilter
    {
        public List<string> ToolIds { get; set; }
    }

    public class SystemInfo
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }
}
