// Stand-in for the tool mapping data contracts, an outside package that can't be had.
// It holds only the members that the service stand-in needs to answer from its data file.
using System;
using System.Collections.Generic;

namespace IXVANOR.Mapping.Tool.DataContracts.Models
{
    public class Tool
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class SimpleToolList
    {
        public string Id { get; set; }

        public string MachineId { get; set; }

        public string MaterialId { get; set; }

        public string NcProgramId { get; set; }

        public string WorkpieceDescription { get; set; }
    }

    public class ToolList : SimpleToolList
    {
        /// <summary>
        /// The tool id at each list position.
        /// </summary>
        public List<string> ToolIds { get; set; }
    }

    public class MappedToolList : SimpleToolList
    {
        public List<Tool> Tools { get; set; }
    }

    public class Machine
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class ToolState
    {
        public string ToolId { get; set; }

        public string State { get; set; }
    }

    [Flags]
    public enum ToolListEntryTypeFlags
    {
        None = 0,
        Tools = 1
    }
}

namespace IXVANOR.Mapping.Tool.DataContracts.FileHandling
{
    public enum MappingFileType
    {
        Picture
    }

    public class SolidConverterFileInfo
    {
        public string AssetId { get; set; }

        public string FileName { get; set; }

        public MappingFileType FileType { get; set; }
    }
}
