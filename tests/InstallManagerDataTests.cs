/*
 * Unit tests for the objects built by ObjectFactory. They cover the silent command lines, the
 * installed version read from the uninstall key, platform matching in the platform-update JSON,
 * and the metadata URLs chosen by the test-location flags. Each registry change goes through
 * RegistryValues and is undone when its using block ends.
 */
using SOLRATRA.InstallManagerData.Classes;
using SOLRATRA.InstallManagerData.Factories;
using SOLRATRA.NetTools.Helpers;
using System;
using Xunit;

namespace IMSilentUpdate.Tests
{
    public class InstallManagerDataTests
    {
        /// <summary>
        /// The uninstall entry under WOW6432Node that these tests and SilentUpdateTests use for the
        /// installed version and uninstall string.
        /// </summary>
        internal const string UNINSTALL_KEY = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{D2DA930B-CB5D-4DD6-BF62-BE6C310A353D}";

        [Fact]
        public void CommandLinesOfTheSilentUpdate()
        {
            var provider = ObjectFactory.NewInstallManagerDataProvider();
            Assert.Equal("/silent /ISFeatureInstall:SOLRATRA_core,Display,OC,Peripheral,Audio",
                provider.getCLIParam(InstallManagerParam.AllSilentWithToast));
            Assert.Equal("/silent /ISFeatureInstall:TorritixCoreService,SOLRATRA_core,GameLibrary,FX,Peripheral,Display,OC",
                provider.getCLIParam(InstallManagerParam.ArchonUpdateWithToast));
        }

        [Fact]
        public void InstalledVersionIsReadFromTheUninstallKey()
        {
            var provider = ObjectFactory.NewInstallManagerDataProvider();
            using (new RegistryValues()
                .Set(UNINSTALL_KEY, "UninstallString", @"""C:\Program Files\SOLRATRA\uninstall.exe""")
                .Set(UNINSTALL_KEY, "DisplayVersion", "5.1.2.3"))
            {
                Assert.Equal(new Version(5, 1, 2, 3), provider.getInstallManagerData().InstallVersion);
            }
            using (new RegistryValues().RemoveKey(UNINSTALL_KEY))
            {
                Assert.Equal(new Version(0, 0, 0, 0), provider.getInstallManagerData().InstallVersion);
            }
        }

        [Fact]
        public void PlatformIsFoundByManufacturerAndModel()
        {
            var manager = ObjectFactory.NewUpdateMetadataManager();
            manager.PlatformUpdateJson = @"{""DynamicURL"":[{""PlatformGroupUpdateDesc"":""Archon"",""Platforms"":[
                {""Manufacturer"":""Cyberel"",""Model"":[""CX-1""],""Folder"":""CX""},
                {""Manufacturer"":""Torritix Inc."",""Model"":[""AW-R15"",""AW-R16""],""Folder"":""AWR""}]}]}";
            // Model and manufacturer must match together. "AW-R16" is listed under the queried
            // manufacturer, "AW-R17" is not listed at all, and "CX-1" is listed only under another
            // manufacturer.
            Assert.True(manager.CheckPlatformInPlatformUpdateRepository("AW-R16", "Torritix Inc."));
            Assert.False(manager.CheckPlatformInPlatformUpdateRepository("AW-R17", "Torritix Inc."));
            Assert.False(manager.CheckPlatformInPlatformUpdateRepository("CX-1", "Torritix Inc."));
        }

        [Fact]
        public void TestLocationFlagsChangeTheMetadataUrls()
        {
            using (new RegistryValues()
                .Set(FlagRegistryHelper.SETTINGS_KEY, "SOLRATRAMetadataTestLocation", "Beta")
                .Set(FlagRegistryHelper.SETTINGS_KEY, "DeviceMetadataTestEnabled", 1))
            {
                // Created after both flags are written, so they are already in place whenever the
                // manager reads them.
                var manager = new UpdateMetadataManager();
                Assert.Equal("https://updates.vendor.example/non_du/products/InstallManagerTest/Beta/isupdate.xml", manager.SOLRATRAIntrepidMetadataUrl);
                Assert.Equal("https://updates.vendor.example/non_du/products/FXMetadata2Test", manager.DeviceMetadataUrl);
            }
        }
    }
}
