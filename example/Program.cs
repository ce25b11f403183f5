/*
 * Prints a summary of a CamData system read through a V4 repository opened on the path given as
 * the first argument. It prints the system name and version, the machines, and every tool list
 * with its tools, then the states and picture size of the first tool of the first list. The
 * repository is disposed when the using block ends.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IXVANOR.CamData.Repository;

namespace IXVANOR.CamData.Example
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            using (var repository = new CamDataRepositoryV4(args[0], false))
            {
                var systemInfo = repository.GetSystemData();
                Console.WriteLine($"System: {systemInfo.Name} {systemInfo.Version}");

                foreach (var machine in repository.GetMachines())
                {
                    Console.WriteLine($"Machine {machine.Id}: {machine.Name}");
                }

                var toolLists = repository.GetToolLists();
                // Each entry from GetToolLists is looked up again by id as a mapped list, and the
                // inner loop prints that list's Tools.
                foreach (var simpleToolList in toolLists)
                {
                    var toolList = repository.GetMappedToolList(simpleToolList.Id);
                    Console.WriteLine($"Tool list {toolList.Id} on machine {toolList.MachineId} for {toolList.WorkpieceDescription}:");
                    foreach (var tool in toolList.Tools)
                    {
                        Console.WriteLine($"  {tool.Id}: {tool.Name}");
                    }
                }

                // Needs at least one tool list whose first entry exists; otherwise the indexing
                // throws.
                var toolId = repository.GetToolList(toolLists[0].Id).ToolIds[0];
                foreach (var toolState in repository.GetToolStates(toolId))
                {
                    Console.WriteLine($"Tool {toolId} state: {toolState.State}");
                }

                using (Stream picture = await repository.ExtractBitmapFromPackage(toolId))
                {
                    var pictureBytes = new MemoryStream();
                    picture.CopyTo(pictureBytes);
                    Console.WriteLine($"Tool {toolId} picture: {pictureBytes.Length} bytes");
                }
            }
        }
    }
}
