using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.Mapping.Tool.DataContracts;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;
using IXVANOR.Mapping.Tool.DataContracts.Models;

namespace IXVANOR.CamData.Repository.Contracts
{
    /// <summary>
    /// Interface for a cam data repository presenting a command pattern like usage.
    /// </summary>
    public interface ICamDataRepository : IDisposable
    {
        /// <summary>
        /// Opens a connection and try to query the cam data.
        /// </summary>
        void Connect();

        /// <summary>
        /// Gets a bool value that indicates whether the repository is connected to the cam data.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Determines whether tool data is existing.
        /// </summary>
        /// <param name="toolId">Id of the tool</param>
        /// <returns>true if available</returns>
        bool IsToolAvailable(string toolId);

        /// <summary>
        /// Asynchronously determines whether tool data is existing.
        /// </summary>
        /// <param name="toolId">Id of the tool</param>
        /// <returns>A task wrapping the result of this method call. True if available.</returns>
        Task<bool> IsToolAvailableAsync(string toolId);

        /// <summary>
        /// Gets a tool
        /// </summary>
        /// <param name="toolId">Id of the tool</param>
        /// <returns>The tool instance or null</returns>
        Tool GetTool(string toolId);

        /// <summary>
        /// Asynchronously gets a tool
        /// </summary>
        /// <param name="toolId">Id of the tool</param>
        /// <returns>A task wrapping the result of this method call.
        /// Returns the tool instance or null.</returns>
        Task<Tool> GetToolAsync(string toolId);

        /// <summary>
        /// Gets a stream containing the exchange file package.
        /// </summary>
        /// <param name="assetId">Id of the asset i.e. list or tool</param>
        /// <param name="fileTypeFilter">Optional file type filter.</param>
        /// <returns>Binary stream with the package</returns>
        Stream GetFilePackage(string assetId, MappingFileType? fileTypeFilter = null);
        
        /// <summary>
        /// Asynchronously gets a stream containing the exchange file package.
        /// </summary>
        /// <param name="assetId">Id of the asset i.e. list or tool</param>
        /// <param name="fileTypeFilter">Optional file type filter.</param>
        /// <returns>A task wrapping the result of this method call.
        /// Returns the binary stream with the package</returns>
        Task<Stream> GetFilePackageAsync(string assetId, MappingFileType? fileTypeFilter = null);

        /// <summary>
        /// Extracts the thumbnail from a matrix file package and returns it as stream.
        /// </summary>
        /// <param name="toolId">Id of the tool.</param>
        /// <returns>A task wrapping the result of this method call.
        /// If the matrix file package contains a bitmap it will be returned, otherwise null.</returns>
        Task<Stream> ExtractBitmapFromPackage(string toolId);

        /// <summary>
        /// Gets the available package file infos
        /// </summary>
        /// <param name="assetId">Id of the asset i.e. list or tool</param>
        /// <returns>List of file infos</returns>
        List<SolidConverterFileInfo> GetFileInfos(string assetId);

        /// <summary>
        /// Aynchronously gets the available package file infos
        /// </summary>
        /// <param name="assetId">Id of the asset i.e. list or tool</param>
        /// <returns>A task wrapping the result of this method call.
        /// Returns a list of file infos</returns>
        Task<List<SolidConverterFileInfo>> GetFileInfosAsync(string assetId);

        /// <summary>
        /// Gets tools by request filter.
        /// </summary>
        /// <param name="requestFilter">Details to filter tools to be sent to CAM system.</param>
        /// <returns>Readonly collection of tools</returns>
        IReadOnlyCollection<Tool> GetTools(RequestFilter requestFilter);

        /// <summary>
        /// Asynchronously gets tools by request filter.
        /// </summary>
        /// <param name="requestFilter">Details to filter tools to be sent to CAM system.</param>
        /// <returns>A task wrapping the result of this method call.
        /// Returns a readonly collection of tools.</returns>
        Task<IReadOnlyCollection<Tool>> GetToolsAsync(RequestFilter requestFilter);

        /// <summary>
        /// Gets an unmerged tool list with all mapping information.
        /// UID matrix is not set!
        /// </summary>
        /// <param name="toolListId">Id of the tool list</param>
        /// <returns>Mapped tool list</returns>
        MappedToolList GetMappedToolList(string toolListId);

        /// <summary>
        /// Asynchronously gets an unmerged tool list with all mapping information.
        /// UID matrix is not set!
        /// </summary>
        /// <param name="toolListId">Id of the tool list</param>
        /// <returns>A task wrapping the result of this method call.
        /// Returns a mapped tool list</returns>
        Task<MappedToolList> GetMappedToolListAsync(string toolListId);

        /// <summary>
        /// Gets a tool with mapping information from a tool position entry and sets
        /// the list specific properties as well as UID matrix.
        /// If tool list is empty then null will be returned.
        /// </summary>
        /// <param name="toolListId">Id of the tool list</param>
        /// <param name="listPosition">Index of the list position</param>
        /// <returns>Tool instance or null</returns>
        Tool GetToolMergedWithListMapping(
            string toolListId,
            int listPosition);

        /// <summary>
        /// Gets a tool with mapping information from a tool position entry and sets
        /// the list specific properties as well as UID matrix.
        /// If tool list is empty then null will be returned.
        /// </summary>
        /// <param name="toolListId">Id of the tool list</param>
        /// <param name="listPosition">Index of the list position</param>
        /// <returns>A task wrapping the result of this method call.
        /// Returns a tool instance or null.</returns>
        Task<Tool> GetToolMergedWithListMappingAsync(
            string toolListId,
            int listPosition);

        /// <summary>
        /// Checks if the tool list exists.
        /// </summary>
        /// <param name="toolListId">Id of the tool list</param>
        /// <returns>true if exists otherwise false</returns>
        bool ToolListExists(string toolListId);

        /// <summary>
        /// Asynchronously checks if the tool list exists.
        /// </summary>
        /// <param name="toolListId">Id of the tool list</param>
        /// <returns>A task wrapping the result of this method call.
        /// Returns true if exists otherwise false.</returns>
        Task<bool> ToolListExistsAsync(string toolListId);

        /// <summary>
        /// Gets a tool list instance.
        /// </summary>
        /// <param name="toolListId">Id of the tool list</param>
        /// <returns>The tool list instance or null</returns>
        ToolList GetToolList(string toolListId);
        
        /// <summary>
        /// Asynchronously gets a tool list instance.
        /// </summary>
        /// <param name="toolListId">Id of the tool list</param>
        /// <returns>A task wrapping the result of this method call.
        /// Returns the tool list instance or null.</returns>
        Task<ToolList> GetToolListAsync(string toolListId);

        /// <summary>
        /// Gets a list of tool lists by filter. Filters will combined/"and-joined", if given.
        /// </summary>
        /// <param name="materialId">Id of the material (optional filter)</param>
        /// <param name="machineId">Id of the machine (optional filter)</param>
        /// <param name="ncProgramId">Id of the nc program (optional filter)</param>
        /// <param name="workpieceDescription">Workpiece description (optional filter)</param>
        /// <param name="toolListId">Id of the tool list (optional filter)</param>
        /// <returns>List of tool lists (operand)</returns>
        List<SimpleToolList> GetToolLists(
            string materialId = "",
            string machineId = "",
            string ncProgramId = "",
            string workpieceDescription = "",
            string toolListId = "");

        /// <summary>
        /// Asynchronously gets a list of tool lists by filter. Filters will combined/"and-joined", if given.
        /// </summary>
        /// <param name="materialId">Id of the material (optional filter)</param>
        /// <param name="machineId">Id of the machine (optional filter)</param>
        /// <param name="ncProgramId">Id of the nc program (optional filter)</param>
        /// <param name="workpieceDescription">Workpiece description (optional filter)</param>
        /// <param name="toolListId">Id of the tool list (optional filter)</param>
        /// <returns>A task wrapping the result of this method call.
        /// Returns a list of tool lists (operand)</returns>
        Task<List<SimpleToolList>> GetToolListsAsync(
            string materialId = "",
            string machineId = "",
            string ncProgramId = "",
            string workpieceDescription = "",
            string toolListId = "");

        /// <summary>
        /// Transfers a tool list into cam data.
        /// </summary>
        /// <param name="toolList">Tool list to be transfered</param>
        /// <param name="deleteExistingList">If 'true' any existing list with the same id 
        /// will be replaced, else ony the new entries will be added</param>
        /// <param name="deleteExistingEntries">Specifies the entries to be deleted.</param>
        /// <returns>true if the transfer succeeded</returns>
        bool TransferList(
            ToolList toolList,
            bool deleteExistingList,
            ToolListEntryTypeFlags? deleteExistingEntries
            );

        /// <summary>
        /// Asynchronously transfers a tool list into cam data.
        /// </summary>
        /// <param name="toolList">Tool list to be transfered</param>
        /// <param name="deleteExistingList">If 'true' any existing list with the same id 
        /// will be replaced, else ony the new entries will be added</param>
        /// <param name="deleteExistingEntries">Specifies the entries to be deleted.</param>
        /// <returns>A task wrapping the result of this method call.
        /// The task result is true if the transfer succeeded.</returns>
        Task<bool> TransferListAsync(
            ToolList toolList,
            bool deleteExistingList,
            ToolListEntryTypeFlags? deleteExistingEntries
            );

        /// <summary>
        /// Gets the meta data about the tool management system
        /// </summary>
        /// <returns>System Information</returns>
        SystemInfo GetSystemData();

        /// <summary>
        /// Asynchronously gets the meta data about the tool management system
        /// </summary>
        /// <returns>A task wrapping the result of this method call.
        /// The task result returns a SystemInfo instance with meta data</returns>
        Task<SystemInfo> GetSystemDataAsync();

        /// <summary>
        /// Gets a list of machines
        /// </summary>
        /// <returns>List of machines</returns>
        List<Machine> GetMachines();

        /// <summary>
        /// Asynchronously gets a list of machines
        /// </summary>
        /// <returns>A task wrapping the result of this method call.
        /// The task result returns a list of machines.</returns>
        Task<List<Machine>> GetMachinesAsync();

        /// <summary>
        /// Gets the status information of a tool.
        /// </summary>
        /// <param name="toolId">Id of the tool</param>
        /// <returns>Status instance or null</returns>
        List<ToolState> GetToolStates(string toolId);

        /// <summary>
        /// Gets the status information of a tool.
        /// </summary>
        /// <param name="toolId">Id of the tool</param>
        /// <returns>A task wrapping the result of this method call.
        /// The task result returns a status instance or null.</returns>
        Task<List<ToolState>> GetToolStatesAsync(string toolId);
    }
}
