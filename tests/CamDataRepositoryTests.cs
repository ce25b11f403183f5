/*
 * Checks the CamData repositories end to end against a small XML data file. Each test gets a fresh
 * temporary folder holding camdata.xml and a picture file, builds a V4 or GlobalLine repository on
 * it and compares the answers with the values written in DataXml. xUnit creates a new class
 * instance per test, so the constructor and Dispose give every test its own files, and changes
 * made by TransferList never reach another test. Most tests call both the synchronous and the
 * Async form of one repository method, often with a different id so that each form covers another
 * case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Ionic.Zip;
using IXVANOR.Cam.DataService.Contracts;
using IXVANOR.Mapping.Tool.DataContracts.FileHandling;
using IXVANOR.Mapping.Tool.DataContracts.Models;
using Xunit;

namespace IXVANOR.CamData.Repository.Tests
{
    public class CamDataRepositoryTests : IDisposable
    {
        /// <summary>
        /// The ids are chosen to link up: list L1 holds T2 before T1, the reverse of the Tools
        /// order, so the ordering tests can tell list order from file order. T1 has two states and
        /// the only file entry, while T2 has neither, which the empty-result tests rely on. Element
        /// names follow the XmlSerializer defaults for CamDataFile, so each List&lt;string&gt;
        /// entry is written as a string element.
        /// </summary>
        private const string DataXml = @"<CamData>
  <SystemInfo><Name>Test system</Name><Version>4.1</Version></SystemInfo>
  <Machines>
    <Machine><Id>M1</Id><Name>Mill</Name></Machine>
    <Machine><Id>M2</Id><Name>Lathe</Name></Machine>
  </Machines>
  <Tools>
    <Tool><Id>T1</Id><Name>End mill</Name></Tool>
    <Tool><Id>T2</Id><Name>Drill</Name></Tool>
    <Tool><Id>T3</Id><Name>Turning tool</Name></Tool>
  </Tools>
  <ToolLists>
    <ToolList><Id>L1</Id><MachineId>M1</MachineId><MaterialId>STEEL</MaterialId><NcProgramId>P1</NcProgramId>
      <WorkpieceDescription>Flange</WorkpieceDescription><ToolIds><string>T2</string><string>T1</string></ToolIds></ToolList>
    <ToolList><Id>L2</Id><MachineId>M2</MachineId><MaterialId>ALU</MaterialId><NcProgramId>P2</NcProgramId>
      <WorkpieceDescription>Shaft</WorkpieceDescription><ToolIds><string>T3</string></ToolIds></ToolList>
  </ToolLists>
  <ToolStates>
    <ToolState><ToolId>T1</ToolId><State>Ready</State></ToolState>
    <ToolState><ToolId>T1</ToolId><State>Worn</State></ToolState>
    <ToolState><ToolId>T2</ToolId><State>Ready</State></ToolState>
  </ToolStates>
  <Files>
    <SolidConverterFileInfo><AssetId>T1</AssetId><FileName>T1.png</FileName><FileType>Picture</FileType></SolidConverterFileInfo>
  </Files>
</CamData>";

        /// <summary>
        /// Written as T1.png beside the data file so that the Files entry for T1 resolves to it;
        /// the extraction test compares the returned stream with these bytes one for one.
        /// </summary>
        private static readonly byte[] Picture = { 1, 2, 3, 4 };

        /// <summary>
        /// Created once per test instance and removed with all its contents in Dispose.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        private readonly string _dataFilePath;

        public CamDataRepositoryTests()
        {
            // The name camdata.xml matters: the GlobalLine address test passes only this folder
            // and still expects this file's system name.
            _dataFilePath = Path.Combine(_folder, "camdata.xml");
            File.WriteAllText(_dataFilePath, DataXml);
            File.WriteAllBytes(Path.Combine(_folder, "T1.png"), Picture);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The ini-file constructor is given the data file itself. The first block checks that
        /// construction alone does not connect; the second checks that a query without Connect
        /// still answers and leaves the repository connected.
        /// </summary>
        [Fact]
        public void V4RepositoryFromIniFileConnectsExplicitlyAndOnDemand()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, "master", "target", "converter", false))
            {
                Assert.False(repository.IsConnected);
                repository.Connect();
                Assert.True(repository.IsConnected);
            }

            using (var repository = new CamDataRepositoryV4(_dataFilePath, "master", "target", "converter", false))
            {
                Assert.Equal("End mill", repository.GetTool("T1").Name);
                Assert.True(repository.IsConnected);
            }
        }

        /// <summary>
        /// The two-argument V4 constructor takes the data file path directly.
        /// </summary>
        [Fact]
        public void V4RepositoryFromFileAnswersFromIt()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Equal("Drill", repository.GetTool("T2").Name);
            }
        }

        /// <summary>
        /// With or without a trailing slash, a services suffix on the folder's file URI must not
        /// stop the repository from finding camdata.xml in that folder.
        /// </summary>
        [Theory]
        [InlineData("/services")]
        [InlineData("/services/")]
        public void GlobalLineRepositoryDropsTheServicesPartOfTheAddress(string suffix)
        {
            var loginServiceAddress = new Uri(_folder).AbsoluteUri + suffix;
            using (var repository = new CamDataRepositoryGlobalLine(loginServiceAddress, "module", "user", "secret", false,
                "On", "http://proxy.test:8080", "proxyUser", "proxySecret", "domain"))
            {
                Assert.Equal("Test system", repository.GetSystemData().Name);
            }
        }

        /// <summary>
        /// The GlobalLine file-path constructor is given the data file; the two Machine entries
        /// give the expected count.
        /// </summary>
        [Fact]
        public void GlobalLineRepositoryFromFileAnswersFromIt()
        {
            using (var repository = new CamDataRepositoryGlobalLine(_dataFilePath, "user", "secret", false))
            {
                Assert.Equal(2, repository.GetMachines().Count);
            }
        }

        /// <summary>
        /// Covers three modes. System gives a proxy carrying CredentialCache.DefaultCredentials. On
        /// gives a WebProxy with the given address, local addresses not bypassed, and a
        /// NetworkCredential built from user, password and domain. Off gives null even when an
        /// address and credentials are passed.
        /// </summary>
        [Fact]
        public void GetProxyBuildsTheProxyThatTheModeNames()
        {
            var systemProxy = CamDataRepository.GetProxy("System", null, null, null, null);
            Assert.Same(CredentialCache.DefaultCredentials, systemProxy.Credentials);

            var proxy = Assert.IsType<WebProxy>(CamDataRepository.GetProxy("On", "http://proxy.test:8080", "user", "secret", "domain"));
            Assert.Equal(new Uri("http://proxy.test:8080"), proxy.Address);
            Assert.False(proxy.BypassProxyOnLocal);
            var credential = Assert.IsType<NetworkCredential>(proxy.Credentials);
            Assert.Equal(("user", "secret", "domain"), (credential.UserName, credential.Password, credential.Domain));

            Assert.Null(CamDataRepository.GetProxy("Off", "http://proxy.test:8080", "user", "secret", "domain"));
        }

        /// <summary>
        /// T9 appears nowhere in the data file.
        /// </summary>
        [Fact]
        public async Task IsToolAvailableTellsKnownFromUnknownTools()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.True(repository.IsToolAvailable("T1"));
                Assert.False(await repository.IsToolAvailableAsync("T9"));
            }
        }

        [Fact]
        public async Task GetToolGivesTheTool()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Equal("Turning tool", repository.GetTool("T3").Name);
                Assert.Equal("End mill", (await repository.GetToolAsync("T1")).Name);
            }
        }

        /// <summary>
        /// T1's only file is a picture, so both the unfiltered package and the one filtered to
        /// Picture hold just T1.png; Ionic.Zip's ZipFile.Read opens each returned stream as a zip.
        /// </summary>
        [Fact]
        public async Task GetFilePackageHoldsTheToolsFiles()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            using (var package = repository.GetFilePackage("T1"))
            using (var filteredPackage = await repository.GetFilePackageAsync("T1", MappingFileType.Picture))
            {
                Assert.Equal(new[] { "T1.png" }, ZipFile.Read(package).EntryFileNames);
                Assert.Equal(new[] { "T1.png" }, ZipFile.Read(filteredPackage).EntryFileNames);
            }
        }

        [Fact]
        public async Task ExtractBitmapFromPackageGivesThePictureToRead()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            using (var picture = await repository.ExtractBitmapFromPackage("T1"))
            {
                var read = new MemoryStream();
                picture.CopyTo(read);
                Assert.Equal(Picture, read.ToArray());
            }
        }

        /// <summary>
        /// T2 has no file entry, and the repository is expected to return the shared Stream.Null
        /// instance itself, not just any empty stream.
        /// </summary>
        [Fact]
        public async Task ExtractBitmapFromPackageWithoutPictureGivesAnEmptyStream()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Same(Stream.Null, await repository.ExtractBitmapFromPackage("T2"));
            }
        }

        /// <summary>
        /// T1's one file entry is named T1.png; T2 has none, so an empty list is expected rather
        /// than null, since Assert.Empty rejects null.
        /// </summary>
        [Fact]
        public async Task GetFileInfosListsTheToolsFiles()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Equal("T1.png", repository.GetFileInfos("T1").Single().FileName);
                Assert.Empty(await repository.GetFileInfosAsync("T2"));
            }
        }

        /// <summary>
        /// The expected order T1, T3 is that of both the filter and the data file, so this test
        /// does not tell which of them sets the order.
        /// </summary>
        [Fact]
        public async Task GetToolsGivesTheFilteredTools()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                var requestFilter = new RequestFilter { ToolIds = new List<string> { "T1", "T3" } };
                Assert.Equal(new[] { "T1", "T3" }, repository.GetTools(requestFilter).Select(t => t.Id));
                Assert.Equal(new[] { "T1", "T3" }, (await repository.GetToolsAsync(requestFilter)).Select(t => t.Id));
            }
        }

        /// <summary>
        /// L1 lists T2 before T1 while the data file holds T1 first, so the expected T2, T1 shows
        /// that the tools come in list order.
        /// </summary>
        [Fact]
        public async Task GetMappedToolListGivesTheListWithItsTools()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                var toolList = repository.GetMappedToolList("L1");
                Assert.Equal("Flange", toolList.WorkpieceDescription);
                Assert.Equal(new[] { "T2", "T1" }, toolList.Tools.Select(t => t.Id));
                Assert.Equal("T3", (await repository.GetMappedToolListAsync("L2")).Tools.Single().Id);
            }
        }

        /// <summary>
        /// Positions count from 0: in L1, which holds T2 then T1, position 1 gives T1 and position
        /// 0 gives T2.
        /// </summary>
        [Fact]
        public async Task GetToolMergedWithListMappingGivesTheToolAtThePosition()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Equal("T1", repository.GetToolMergedWithListMapping("L1", 1).Id);
                Assert.Equal("T2", (await repository.GetToolMergedWithListMappingAsync("L1", 0)).Id);
            }
        }

        /// <summary>
        /// The repository names this ToolListExists, while ICamDataService names it ListExists.
        /// </summary>
        [Fact]
        public async Task ToolListExistsTellsKnownFromUnknownLists()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.True(repository.ToolListExists("L2"));
                Assert.False(await repository.ToolListExistsAsync("L9"));
            }
        }

        /// <summary>
        /// ToolIds keep the order T2, T1 written for L1 in the data file.
        /// </summary>
        [Fact]
        public async Task GetToolListGivesTheList()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Equal(new[] { "T2", "T1" }, repository.GetToolList("L1").ToolIds);
                Assert.Equal("M2", (await repository.GetToolListAsync("L2")).MachineId);
            }
        }

        /// <summary>
        /// Empty filters are ignored and all the set ones must match. STEEL with P1 and Flange
        /// picks L1. STEEL with M2, passed positionally as material and machine, matches nothing,
        /// because L1 is STEEL on M1 and L2 is ALU on M2.
        /// </summary>
        [Fact]
        public async Task GetToolListsAndJoinsTheFilters()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Equal(new[] { "L1", "L2" }, repository.GetToolLists().Select(l => l.Id));
                Assert.Equal("L2", repository.GetToolLists(machineId: "M2").Single().Id);
                Assert.Equal("L1", (await repository.GetToolListsAsync("STEEL", ncProgramId: "P1", workpieceDescription: "Flange")).Single().Id);
                Assert.Empty(await repository.GetToolListsAsync("STEEL", "M2"));
            }
        }

        /// <summary>
        /// L3 does not exist yet, so it is added as given. L1 does exist and the list itself is
        /// kept, but the Tools flag clears its T2 and T1 before T3 is added, leaving only T3.
        /// </summary>
        [Fact]
        public async Task TransferListAddsOrReplacesTheList()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.True(repository.TransferList(new ToolList { Id = "L3", ToolIds = new List<string> { "T3" } }, false, null));
                Assert.Equal(new[] { "T3" }, repository.GetToolList("L3").ToolIds);

                Assert.True(await repository.TransferListAsync(new ToolList { Id = "L1", ToolIds = new List<string> { "T3" } }, false, ToolListEntryTypeFlags.Tools));
                Assert.Equal(new[] { "T3" }, repository.GetToolList("L1").ToolIds);
            }
        }

        /// <summary>
        /// Name and version come from the single SystemInfo element of DataXml.
        /// </summary>
        [Fact]
        public async Task GetSystemDataGivesTheSystemInfo()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Equal("Test system", repository.GetSystemData().Name);
                Assert.Equal("4.1", (await repository.GetSystemDataAsync()).Version);
            }
        }

        /// <summary>
        /// Machines come back in data-file order, M1 then M2.
        /// </summary>
        [Fact]
        public async Task GetMachinesListsTheMachines()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Equal(new[] { "M1", "M2" }, repository.GetMachines().Select(m => m.Id));
                Assert.Equal(new[] { "Mill", "Lathe" }, (await repository.GetMachinesAsync()).Select(m => m.Name));
            }
        }

        /// <summary>
        /// T1 has two state entries, returned in data-file order, Ready then Worn; T2 has one.
        /// </summary>
        [Fact]
        public async Task GetToolStatesGivesTheToolsStates()
        {
            using (var repository = new CamDataRepositoryV4(_dataFilePath, false))
            {
                Assert.Equal(new[] { "Ready", "Worn" }, repository.GetToolStates("T1").Select(s => s.State));
                Assert.Equal("Ready", (await repository.GetToolStatesAsync("T2")).Single().State);
            }
        }

        /// <summary>
        /// Dispose is called directly rather than through using, so IsConnected can still be read
        /// afterwards.
        /// </summary>
        [Fact]
        public void DisposeLeavesTheRepositoryDisconnected()
        {
            var repository = new CamDataRepositoryV4(_dataFilePath, false);
            repository.Connect();

            repository.Dispose();

            Assert.False(repository.IsConnected);
        }

        /// <summary>
        /// Connect reads the file, so the missing path surfaces there and not at construction; the
        /// using block still disposes the repository afterwards.
        /// </summary>
        [Fact]
        public void MissingDataFileSurfacesAsFileNotFoundException()
        {
            using (var repository = new CamDataRepositoryV4(Path.Combine(_folder, "missing.xml"), false))
            {
                Assert.Throws<FileNotFoundException>(() => repository.Connect());
            }
        }
    }
}
