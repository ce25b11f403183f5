/*
 * Wraps an ICamDataService built by a caller-supplied factory, so that each operation first makes
 * sure there is a connection and then forwards to the inner service. Most synchronous operations
 * run the inner call on a thread-pool thread through RunAsTask and block for its result. If that
 * call throws a single exception, it is rethrown in place of the AggregateException that waiting
 * produces. Asynchronous operations await the inner task directly. The inner service is created
 * once in the constructor and kept for the object's lifetime; Dispose shuts it down, logs around
 * the shutdown and swallows any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.External.Logger;
using IXVANOR.Mapping.Tool.DataContracts.Models;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;

namespace IXVANOR.CamData.Repository
{
    public class CamDataServiceClientWrapper : ICamDataService, IDisposable
    {
        /// <summary>
        /// Set at the start of the first Dispose(bool) call, so later calls from Dispose or the
        /// finalizer do nothing.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        /// Created once by the constructor's factory; every member forwards to this instance, and
        /// Dispose(true) disposes it.
        /// </summary>
        private readonly ICamDataService _dataService;

        /// <summary>
        /// The factory runs on a thread-pool thread and the constructor blocks until it returns; a
        /// single exception from the factory escapes from the constructor itself rather than
        /// wrapped in an AggregateException.
        /// </summary>
        public CamDataServiceClientWrapper(Func<ICamDataService> createDataServiceFunc)
        {
            //try to create webservice client in a seperate task
            //task.Wait also throws an aggregated exception which must be "un-aggregated" in case of a single exception
            _dataService = RunAsTask(() => createDataServiceFunc());
        }

        /// <summary>
        /// Read from the inner service on every access; nothing is cached here.
        /// </summary>
        public bool IsConnected => _dataService.IsConnected;

        public void Connect()
        {
            // Skips the blocking connect when the inner service already reports a connection, so
            // repeated calls cost only this property read.
            if (_dataService.IsConnected)
                return;

            RunAsTask(() => _dataService.Connect());
        }

        public bool IsToolAvailable(string toolId)
        {
            // Every operation below uses this same guard: when not connected it connects
            // synchronously first, so a failed connect throws before the inner call is made.
            if (!IsConnected)
                Connect();

            var result = RunAsTask(() => _dataService.IsToolAvailable(toolId));
            return result;
        }

        public async Task<bool> IsToolAvailableAsync(string toolId)
        {
            // Connect blocks here even in the asynchronous path; only the inner call after it is
            // awaited, so its exceptions arrive through the returned task without RunAsTask's
            // unwrapping.
            if (!IsConnected)
                Connect();

            var result = await _dataService.IsToolAvailableAsync(toolId);
            return result;
        }

        public Tool GetTool(string toolId)
        {
            if (!IsConnected)
                Connect();

            var result = RunAsTask(() => _dataService.GetTool(toolId));
            return result;
        }

        public async Task<Tool> GetToolAsync(string toolId)
        {
            if (!IsConnected)
                Connect();

            return await _dataService.GetToolAsync(toolId);
        }

        public Stream GetFilePackage(string toolId, MappingFileType? fileTypeFilter = null)
        {
            if (!IsConnected)
                Connect();

            var result = RunAsTask(() => _dataService.GetFilePackage(toolId, fileTypeFilter));
            return result;
        }

        public async Task<Stream> GetFilePackageAsync(string toolId, MappingFileType? fileTypeFilter = null)
        {
            if (!IsConnected)
                Connect();

            return await _dataService.GetFilePackageAsync(toolId, fileTypeFilter);
        }

        public List<SolidConverterFileInfo> GetFileInfos(string assetId)
        {
            if (!IsConnected)
                Connect();

            var result = RunAsTask(() => _dataService.GetFileInfos(assetId));
            return result;
        }

        public async Task<List<SolidConverterFileInfo>> GetFileInfosAsync(string assetId)
        {
            if (!IsConnected)
                Connect();

            return await _dataService.GetFileInfosAsync(assetId);
        }

        public List<Tool> GetTools(RequestFilter requestFilter)
        {
            if (!IsConnected)
                Connect();

            var result = RunAsTask(() => _dataService.GetTools(requestFilter));
            return result;
        }

        public async Task<List<Tool>> GetToolsAsync(RequestFilter requestFilter)
        {
            if (!IsConnected)
                Connect();

            return await _dataService.GetToolsAsync(requestFilter);
        }

        public MappedToolList GetMappedToolList(string toolListId)
        {
            if (!IsConnected)
                Connect();

            // Unlike most synchronous members, this call runs on the caller's thread without
            // RunAsTask, as do GetToolMergedWithListMapping, GetToolList and GetToolLists, so
            // exceptions reach the caller directly.
            var result = _dataService.GetMappedToolList(toolListId);
            return result;
        }

        public async Task<MappedToolList> GetMappedToolListAsync(string toolListId)
        {
            if (!IsConnected)
                Connect();

            var result = await _dataService.GetMappedToolListAsync(toolListId);
            return result;
        }

        public Tool GetToolMergedWithListMapping(string toolListId, int listPosition)
        {
            if (!IsConnected)
                Connect();

            var result = _dataService.GetToolMergedWithListMapping(toolListId, listPosition);
            return result;
        }

        public async Task<Tool> GetToolMergedWithListMappingAsync(string toolListId, int listPosition)
        {
            if (!IsConnected)
                Connect();

            var result = await _dataService.GetToolMergedWithListMappingAsync(toolListId, listPosition);
            return result;
        }

        public bool ListExists(string toolListId)
        {
            if (!IsConnected)
                Connect();

            var result = RunAsTask(() => _dataService.ListExists(toolListId));
            return result;
        }

        public async Task<bool> ListExistsAsync(string toolListId)
        {
            if (!IsConnected)
                Connect();

            var result = await _dataService.ListExistsAsync(toolListId);
            return result;
        }

        public ToolList GetToolList(string toolListId)
        {
            if (!IsConnected)
                Connect();

            var result = _dataService.GetToolList(toolListId);
            return result;
        }

        public async Task<ToolList> GetToolListAsync(string toolListId)
        {
            if (!IsConnected)
                Connect();

            var result = await _dataService.GetToolListAsync(toolListId);
            return result;
        }

        /// <summary>
        /// The empty-string defaults are passed through unchanged; what an empty filter value means
        /// is decided by the inner service.
        /// </summary>
        public List<SimpleToolList> GetToolLists(string materialId = "", string machineId = "",
            string ncProgramId = "", string workpieceDescription = "", string toolListId = "")
        {
            if (!IsConnected)
                Connect();

            var result = _dataService.GetToolLists(materialId, machineId, ncProgramId, workpieceDescription, toolListId);
            return result;
        }

        public async Task<List<SimpleToolList>> GetToolListsAsync(string materialId = "", string machineId = "",
            string ncProgramId = "", string workpieceDescription = "", string toolListId = "")
        {
            if (!IsConnected)
                Connect();

            var result = await _dataService.GetToolListsAsync(materialId, machineId, ncProgramId, workpieceDescription, toolListId);
            return result;
        }

        public bool TransferList(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries)
        {
            if (!IsConnected)
                Connect();

            // The list and both delete options are forwarded as given, including a null
            // deleteExistingEntries.
            var result = RunAsTask(() => _dataService.TransferList(toolList, deleteExistingList, deleteExistingEntries));
            return result;
        }

        public async Task<bool> TransferListAsync(ToolList toolList, bool deleteExistingList, ToolListEntryTypeFlags? deleteExistingEntries)
        {
            if (!IsConnected)
                Connect();

            var result = await _dataService.TransferListAsync(toolList, deleteExistingList, deleteExistingEntries);
            return result;
        }

        public SystemInfo GetSystemData()
        {
            if (!IsConnected)
                Connect();

            var data = this.RunAsTask(() => _dataService.GetSystemData());
            return data;
        }

        public async Task<SystemInfo> GetSystemDataAsync()
        {
            if (!IsConnected)
                Connect();

            var data = await _dataService.GetSystemDataAsync();
            return data;
        }

        public List<Machine> GetMachines()
        {
            if (!IsConnected)
                Connect();

            var machines = this.RunAsTask(() => _dataService.GetMachines());
            return machines;
        }

        public async Task<List<Machine>> GetMachinesAsync()
        {
            if (!IsConnected)
                Connect();

            var machines = await _dataService.GetMachinesAsync();
            return machines;
        }

        public List<ToolState> GetToolStates(string toolId)
        {
            if (!IsConnected)
                Connect();

            var result = RunAsTask(() => _dataService.GetToolStates(toolId));
            return result;
        }

        public async Task<List<ToolState>> GetToolStatesAsync(string toolId)
        {
            if (!IsConnected)
                Connect();

            return await _dataService.GetToolStatesAsync(toolId);
        }

        /// <summary>
        /// Runs the action on a thread-pool thread and blocks the caller until it finishes, so the
        /// inner call does not start on the caller's synchronization context.
        /// </summary>
        private void RunAsTask(Action action)
        {
            try
            {
                Task.Run(action).Wait();
            }
            catch (AggregateException e)
            {
                // Wait wraps whatever the action threw; with exactly one inner exception, that
                // exception is rethrown so callers can catch its own type, for example a failure
                // from the inner Connect reaches the caller as that exception type.
                if (e.InnerExceptions.Count == 1)
                {
                    throw e.InnerExceptions[0];
                }

                // With zero or several inner exceptions the AggregateException itself is rethrown
                // unchanged.
                throw;
            }
        }

        /// <summary>
        /// Same pattern as the void overload, but reading Result blocks and returns the action's
        /// value; Result also wraps failures in AggregateException, hence the identical unwrapping
        /// below.
        /// </summary>
        private TResult RunAsTask<TResult>(Func<TResult> action)
        {
            try
            {
                return Task.Run(action).Result;
            }
            catch (AggregateException e)
            {
                if (e.InnerExceptions.Count == 1)
                {
                    throw e.InnerExceptions[0];
                }
                throw;
            }
        }

        /// <summary>
        /// Finalizer path: Dispose(false) only marks the object disposed and never touches the
        /// inner service.
        /// </summary>
        ~CamDataServiceClientWrapper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is removed
            // from the finalization queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern: disposing is true when called from Dispose and false when called from
        /// the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed) return;

            // Marked before any shutdown work, so a shutdown that throws is not retried by a later
            // call.
            _isDisposed = true;

            // During finalization other managed objects may already have been finalized, so the
            // inner service and the logger are left alone.
            if (!disposing)
            {
                return;
            }

            try
            {
                Logger.Info("Shutting down DataService...");

                if (_dataService != null)
                {
                    // The inner Dispose runs on a thread-pool thread and is waited for, so Dispose
                    // returns only after the shutdown has finished or failed.
                    Task.Run(() => _dataService.Dispose()).Wait();
                }

                // If the inner Dispose fails, this message is skipped and the exception, like any
                // thrown while logging, is swallowed by the catch below.
                Logger.Info("Finished shutting down DataService...");
            }
            catch (Exception)
            {
                //no need to pass exception to application teams
            }
        }
    }
}
