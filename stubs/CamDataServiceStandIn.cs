// Stand-in for the tool-management system behind the data service clients, a host server that
// is not rebuilt. It answers every call from a local XML data file (see CamDataFile); the files
// that the data file names lie in the same folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Ionic.Zip;
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;
using IXVANOR.Mapping.Tool.DataContracts.Models;

namespace IXVANOR.Cam.DataService
{
    [XmlRoot("CamData")]
    public class CamDataFile
    {
        public SystemInfo SystemInfo { get; set; }

        public List<Machine> Machines { get; set; } = new List<Machine>();

        public List<Tool> Tools { get; set; } = new List<Tool>();

        public List<ToolList> ToolLists { get; set; } = new List<ToolList>();

        public List<ToolState> ToolStates { get; set; } = new List<ToolState>();

        public List<SolidConverterFileInfo> Files { get; set; } = new List<SolidConverterFileInfo>();
    }

    public abstract class CamDataServiceStandIn : ICamDataService
    {
        private readonly string _dataFilePath;

        private CamDataFile _data;

        protected CamDataServiceStandIn(string dataFilePath)
        {
            _dataFilePath = dataFilePath;
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Reads the data file; a missing file throws FileNotFoundException.
        /// </summary>
        public void Connect()
        {
            using (var stream = File.OpenRead(_dataFilePath))
            {
                _data = (CamDataFile)new XmlSerializer(typeof(CamDataFile)).Deserialize(stream);
            }
            IsConnected = true;
        }

        public void Dispose()
        {
            IsConnected = false;
        }

        public bool IsToolAvailable(string toolId)
        {
            return GetTool(toolId) != null;
        }

        public Tool GetTool(string toolId)
        {
            return _data.Tools.FirstOrDefault(t => t.Id == toolId);
        }

        /// <summary>
        /// A zip of the asset's files, only those of the filter's type when one is given.
        /// </summary>
        public Stream GetFilePackage(string toolId, MappingFileType? fileTypeFilter = null)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(_dataFilePath));
            var package = new MemoryStream();
            using (var zip = new ZipFile())
            {
                foreach (var file in GetFileInfos(toolId).Where(f => fileTypeFilter == null || f.FileType == fileTypeFilter))
                {
                    zip.AddEntry(file.FileName, File.ReadAllBytes(Path.Combine(folder, file.FileName)));
                }
                zip.Save(package);
            }
            package.Position = 0;
            return package;
        }

        public List<SolidConverterFileInfo> GetFileInfos(string assetId)
        {
            return _data.Files.Where(f => f.AssetId == assetId).ToList();
        }

        public List<Tool> GetTools(RequestFilter requestFilter)
        {
            return _data.Tools.Where(t => requestFilter.ToolIds.Contains(t.Id)).ToList();
        }

        public MappedToolList GetMappedToolList(string toolListId)
        {
            var toolList = GetToolList(toolListId);
            var mappedToolList = CopyFields<MappedToolList>(toolList);
            mappedToolList.Tools = toolList.ToolIds.Select(GetTool).ToList();
            return mappedToolList;
        }

        /// <summary>
        /// The tool at the 0-based list position, or null when the list has no entries.
        /// </summary>
        public Tool GetToolMergedWithListMapping(string toolListId, int listPosition)
        {
            var toolIds = GetToolList(toolListId)?.ToolIds;
            return toolIds == null || toolIds.Count == 0 ? null : GetTool(toolIds[listPosition]);
        }

        public bool ListExists(string toolListId)
        {
            return GetToolList(toolListId) != null;
        }

        public ToolList GetToolList(string toolListId)
        {
            return _data.ToolLists.FirstOrDefault(l => l.Id == toolListId);
        }

        /// <summary>
        /// The lists that match every non-empty filter.
        /// </summary>
        public List<SimpleToolList> GetToolLists(string materialId = "", string machineId = "",
            string ncProgramId = "", string workpieceDescription = "", string toolListId = "")
        {
            return _data.ToolLists
                .Where(l => Matches(materialId, l.MaterialId)
                    && Matches(machineId, l.MachineId)
                    && Matches(ncProgramId, l.NcProgramId)
                    && Matches(workpieceDescription, l.WorkpieceDescription)
                    && Matches(toolListId, l.Id))
                .Select(CopyFields<SimpleToolList>)
                .ToList();
        }

        /// <summary>
        /// Replaces or adds the list when deleteExistingList is set or the list is new; otherwise
        /// appends the tools the old list does not hold yet, after clearing them when
        /// deleteExistingEntries has Tools. Kept in memory only.
        /// </summary>
        public bool TransferList(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries)
        {
            var existing = GetToolList(toolList.Id);
            if (deleteExistingList || existing == null)
            {
                _data.ToolLists.Remove(existing);
                _data.ToolLists.Add(toolList);
                return true;
            }

            if (deleteExistingEntries.HasValue && deleteExistingEntries.Value.HasFlag(ToolListEntryTypeFlags.Tools))
            {
                existing.ToolIds.Clear();
            }
            existing.ToolIds.AddRange(toolList.ToolIds.Where(id => !existing.ToolIds.Contains(id)));
            return true;
        }

        public SystemInfo GetSystemData()
        {
            return _data.SystemInfo;
        }

        public List<Machine> GetMachines()
        {
            return _data.Machines;
        }

        public List<ToolState> GetToolStates(string toolId)
        {
            return _data.ToolStates.Where(s => s.ToolId == toolId).ToList();
        }

        public Task<bool> IsToolAvailableAsync(string toolId)
        {
            return Task.FromResult(IsToolAvailable(toolId));
        }

        public Task<Tool> GetToolAsync(string toolId)
        {
            return Task.FromResult(GetTool(toolId));
        }

        public Task<Stream> GetFilePackageAsync(string toolId, MappingFileType? fileTypeFilter = null)
        {
            return Task.FromResult(GetFilePackage(toolId, fileTypeFilter));
        }

        public Task<List<SolidConverterFileInfo>> GetFileInfosAsync(string assetId)
        {
            return Task.FromResult(GetFileInfos(assetId));
        }

        public Task<List<Tool>> GetToolsAsync(RequestFilter requestFilter)
        {
            return Task.FromResult(GetTools(requestFilter));
        }

        public Task<MappedToolList> GetMappedToolListAsync(string toolListId)
        {
            return Task.FromResult(GetMappedToolList(toolListId));
        }

        public Task<Tool> GetToolMergedWithListMappingAsync(string toolListId, int listPosition)
        {
            return Task.FromResult(GetToolMergedWithListMapping(toolListId, listPosition));
        }

        public Task<bool> ListExistsAsync(string toolListId)
        {
            return Task.FromResult(ListExists(toolListId));
        }

        public Task<ToolList> GetToolListAsync(string toolListId)
        {
            return Task.FromResult(GetToolList(toolListId));
        }

        public Task<List<SimpleToolList>> GetToolListsAsync(string materialId = "", string machineId = "",
            string ncProgramId = "", string workpieceDescription = "", string toolListId = "")
        {
            return Task.FromResult(GetToolLists(materialId, machineId, ncProgramId, workpieceDescription, toolListId));
        }

        public Task<bool> TransferListAsync(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries)
        {
            return Task.FromResult(TransferList(toolList, deleteExistingList, deleteExistingEntries));
        }

        public Task<SystemInfo> GetSystemDataAsync()
        {
            return Task.FromResult(GetSystemData());
        }

        public Task<List<Machine>> GetMachinesAsync()
        {
            return Task.FromResult(GetMachines());
        }

        public Task<List<ToolState>> GetToolStatesAsync(string toolId)
        {
            return Task.FromResult(GetToolStates(toolId));
        }

        private static bool Matches(string filter, string value)
        {
            return string.IsNullOrEmpty(filter) || filter == value;
        }

        private static T CopyFields<T>(SimpleToolList source) where T : SimpleToolList, new()
        {
            return new T
            {
                Id = source.Id,
                MachineId = source.MachineId,
                MaterialId = source.MaterialId,
                NcProgramId = source.NcProgramId,
                WorkpieceDescription = source.WorkpieceDescription
            };
        }
    }
}
