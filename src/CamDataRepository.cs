/*
 * A repository base class that sends tool, tool-list, file-package, machine and system-data
 * requests to the ICamDataService held in DataService, and logs each data request inside an
 * ActivityScope. Most members come as sync/async pairs that pass their arguments and results
 * through unchanged. Connect, IsConnected and Dispose go straight to the service without a log
 * scope. ExtractBitmapFromPackage unpacks the first zip entry of a picture-filtered package into
 * memory. TransferList runs the service call on a thread-pool task and blocks until it finishes. A
 * static helper builds a web proxy from a mode string and does not use the service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Ionic.Zip;
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.CamData.Repository.Contracts;
using IXVANOR.External.Logger;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;
using IXVANOR.Mapping.Tool.DataContracts.Models;

namespace IXVANOR.CamData.Repository
{
    public abstract class CamDataRepository : ICamDataRepository, IDisposable
    {
        /// <summary>
        /// Nothing here assigns this, so it must be set before use; every instance member reads it
        /// without a null check and throws NullReferenceException if it is unset.
        /// </summary>
        public ICamDataService DataService { get; set; }
        /// <summary>
        /// Reads the service's state on every access; the repository keeps no connection flag of
        /// its own.
        /// </summary>
        public bool IsConnected => DataService.IsConnected;
        
        public void Connect()
        {
            DataService.Connect();
        }

        /// <summary>
        /// The mode string is compared case-sensitively: "System" gives the platform default proxy
        /// with the current user's credentials, and "On" builds an explicit proxy. Any other value,
        /// including "system" or "Off", returns null. A null mode throws, because Equals is called
        /// on it.
        /// </summary>
        public static IWebProxy GetProxy(string proxyModeValue, string proxyAddress, string proxyUsername,
            string proxyPassword, string proxyDomain)
        {
            IWebProxy proxy = null;

            if (proxyModeValue.Equals("System"))
            {
                proxy = WebRequest.DefaultWebProxy;
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            if (proxyModeValue.Equals("On"))
            {
                // The false argument means local addresses are not bypassed, so they also go
                // through this proxy. A malformed address string makes the WebProxy constructor
                // throw.
                proxy = new WebProxy(proxyAddress, false)
                {
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(proxyUsername, proxyPassword, proxyDomain)
                };
            }

            return proxy;
        }
        
        /// <summary>
        /// Disposing the repository also disposes the service it was given.
        /// </summary>
        public void Dispose()
        {
            // There is no guard, so calling this with DataService unset throws, and calling it
            // twice disposes the service twice.
            DataService.Dispose();
        }

        public bool IsToolAvailable(string toolId)
        {
            // The scope is disposed when the using block ends, so the logged activity covers
            // exactly the service call.
            using (new ActivityScope(Logger.Source, "CamDataRepository: Checking If Tool Is Available"))
            {
                return DataService.IsToolAvailable(toolId);
            }
        }

        public async Task<bool> IsToolAvailableAsync(string toolId)
        {
            // Because the call is awaited inside the using block, the scope stays open until the
            // asynchronous operation completes, not just until it starts.
            using (new ActivityScope(Logger.Source, "CamDataRepository: Checking If Tool Is Available Async"))
            {
                return await DataService.IsToolAvailableAsync(toolId);
            }
        }

        public Tool GetTool(string toolId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool"))
            {
                return DataService.GetTool(toolId);
            }
        }

        public async Task<Tool> GetToolAsync(string toolId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool Async"))
            {
                return await DataService.GetToolAsync(toolId);
            }
        }

        public Stream GetFilePackage(string assetId, MappingFileType? fileTypeFilter = null)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving File Package"))
            {
                return DataService.GetFilePackage(assetId, fileTypeFilter);
            }
        }

        public Task<Stream> GetFilePackageAsync(string assetId, MappingFileType? fileTypeFilter = null)
        {
            // Unlike the other async methods, this one returns the service's task without awaiting
            // it. The scope therefore closes as soon as the task is handed back, which can be
            // before the package download finishes.
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving File Package Async"))
            {
                return DataService.GetFilePackageAsync(assetId, fileTypeFilter);
            }
        }

        /// <summary>
        /// The toolId argument is passed to GetFilePackageAsync as the asset id. The caller owns
        /// the returned stream and should dispose it.
        /// </summary>
        public async Task<Stream> ExtractBitmapFromPackage(string toolId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Extracting Bitmap From Package Async"))
            {
                // This default means a package with no zip entries yields an empty, non-null
                // stream rather than null.
                Stream stream = Stream.Null;

                // Workaround for the System.NotSupportedException which is thrown when the stream is corrupt.
                // The call to Stream.Seek is not supported.
                // https://stackoverflow.com/questions/19440783/exception-onseekparam-not-supported-on-write-only-connection-stream-in-http
                await Task.Run(async () =>
                {
                    // The package stream is disposed when this block ends, so the entry has to be
                    // copied into memory before then.
                    using (var packageStream = await DataService.GetFilePackageAsync(toolId, MappingFileType.Picture))
                    {
                        using (ZipFile zipFile = ZipFile.Read(packageStream))
                        {
                            // Only the first entry in archive order is used, and any further
                            // entries are ignored. With the Picture filter, that entry is taken to
                            // be the bitmap.
                            var zipEntry = zipFile.Entries.FirstOrDefault();

                            if (zipEntry != null)
                            {
                                // This stream is deliberately not put in a using block, because it
                                // is handed back to the caller.
                                var memStream = new MemoryStream();
                                zipEntry.Extract(memStream);
                                // Extract leaves the position at the end of the written data;
                                // without rewinding, the caller's first read would return zero
                                // bytes.
                                memStream.Position = 0;
                                // This assigns the variable captured from the outer method. The
                                // outer await completes only after this lambda finishes, so the
                                // assignment is visible at the return.
                                stream = memStream;
                            }
                        }
                    }
                });

                return stream;
            }
        }

        /// <summary>
        /// The list comes back exactly as the service built it; nothing is filtered or copied here.
        /// </summary>
        public List<SolidConverterFileInfo> GetFileInfos(string assetId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving File Infos"))
            {
                return DataService.GetFileInfos(assetId);
            }
        }
        
        public async Task<List<SolidConverterFileInfo>> GetFileInfosAsync(string assetId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving File Infos Async"))
            {
                return await DataService.GetFileInfosAsync(assetId);
            }
        }
        
        public IReadOnlyCollection<Tool> GetTools(RequestFilter requestFilter)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tools"))
            {
                return DataService.GetTools(requestFilter);
            }
        }

        public async Task<IReadOnlyCollection<Tool>> GetToolsAsync(RequestFilter requestFilter)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tools Async"))
            {
                return await DataService.GetToolsAsync(requestFilter);
            }
        }

        public MappedToolList GetMappedToolList(string toolListId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Mapped Tool List"))
            {
                return DataService.GetMappedToolList(toolListId);
            }
        }

        public async Task<MappedToolList> GetMappedToolListAsync(string toolListId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Mapped Tool List Async"))
            {
                return await DataService.GetMappedToolListAsync(toolListId);
            }
        }

        public Tool GetToolMergedWithListMapping(string toolListId, int listPosition)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool Merged With List Mapping"))
            {
                return DataService.GetToolMergedWithListMapping(toolListId, listPosition);
            }
        }
        
        public async Task<Tool> GetToolMergedWithListMappingAsync(string toolListId, int listPosition)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool Merged With List Mapping Async"))
            {
                return await DataService.GetToolMergedWithListMappingAsync(toolListId, listPosition);
            }
        }
        
        /// <summary>
        /// The public name says ToolList, but the call goes to the service's ListExists.
        /// </summary>
        public bool ToolListExists(string toolListId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Checking If Tool List Exists"))
            {
                return DataService.ListExists(toolListId);
            }
        }

        public async Task<bool> ToolListExistsAsync(string toolListId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Checking If Tool List Exists Async"))
            {
                return await DataService.ListExistsAsync(toolListId);
            }
        }

        public ToolList GetToolList(string toolListId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool List"))
            {
                return DataService.GetToolList(toolListId);
            }
        }

        public async Task<ToolList> GetToolListAsync(string toolListId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool List Async"))
            {
                return await DataService.GetToolListAsync(toolListId);
            }
        }

        /// <summary>
        /// The empty-string defaults are forwarded as they are. How an empty criterion is treated
        /// is decided by the service, not by this method.
        /// </summary>
        public List<SimpleToolList> GetToolLists(
            string materialId = "",
            string machineId = "",
            string ncProgramId = "",
            string workpieceDescription = "",
            string toolListId = "")
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool Lists"))
            {
                return DataService.GetToolLists(
                    materialId,
                    machineId,
                    ncProgramId,
                    workpieceDescription,
                    toolListId);
            }
        }

        public async Task<List<SimpleToolList>> GetToolListsAsync(
            string materialId = "",
            string machineId = "",
            string ncProgramId = "",
            string workpieceDescription = "",
            string toolListId = "")
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool Lists Async"))
            {
                return await DataService.GetToolListsAsync(
                    materialId,
                    machineId,
                    ncProgramId,
                    workpieceDescription,
                    toolListId);
            }
        }

        /// <summary>
        /// Result blocks the calling thread until the transfer ends. A failure in the service
        /// surfaces as an AggregateException wrapping the original exception, not as the original
        /// exception itself.
        /// </summary>
        public bool TransferList(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Transfering Tool List"))
            {
                // Wrap in Task to avoid thread deadlock
                return Task.Run(() => DataService.TransferList(toolList, deleteExistingList, deleteExistingEntries))
                    .Result;
            }
        }

        public async Task<bool> TransferListAsync(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Transfering Tool List Async"))
            {
                // Awaiting inside the using block keeps the log scope open for the whole transfer,
                // which the blocking variant above also does.
                var isSuccessful = await DataService.TransferListAsync(toolList, deleteExistingList, deleteExistingEntries);
                return isSuccessful;
            }
        }

        /// <summary>
        /// Like the other pairs, this sync variant blocks on the service directly, with no Task.Run
        /// wrapper, so only TransferList gets that treatment.
        /// </summary>
        public SystemInfo GetSystemData()
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving System Data"))
            {
                return DataService.GetSystemData();
            }
        }

        public async Task<SystemInfo> GetSystemDataAsync()
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving System Data Async"))
            {
                return await DataService.GetSystemDataAsync();
            }
        }

        public List<Machine> GetMachines()
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Machines"))
            {
                return DataService.GetMachines();
            }
        }

        public async Task<List<Machine>> GetMachinesAsync()
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Machines Async"))
            {
                return await DataService.GetMachinesAsync();
            }
        }

        /// <summary>
        /// The toolId is passed unchanged, and the list returned is whatever the service produces
        /// for it.
        /// </summary>
        public List<ToolState> GetToolStates(string toolId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool States"))
            {
                return DataService.GetToolStates(toolId);
            }
        }

        public async Task<List<ToolState>> GetToolStatesAsync(string toolId)
        {
            using (new ActivityScope(Logger.Source, "CamDataRepository: Retrieving Tool States Async"))
            {
                return await DataService.GetToolStatesAsync(toolId);
            }
        }
    }
}
