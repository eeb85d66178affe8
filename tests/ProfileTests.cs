/*
 * Tests of the configuration manager in two classes. ProfileFileTests runs each test in a fresh
 * working folder and a home folder that starts empty. Its tests check that the hosts file holds
 * the default host only after CreateHostsFile, and that saved server profiles read back and are
 * replaced by a later save. ProfileAndSettingsTests checks how profiles compare and that the
 * program settings name an offline generator that can be loaded by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TibcoQueueMonitor.Entities;
using TibcoQueueMonitor.Interfaces;
using TibcoQueueMonitor.TibcoAdminManagers;
using Xunit;

namespace TibcoQueueMonitor.Tests
{
    /// <summary>
    /// The profiles and hosts files, written in the test host's own home folder (test.runsettings).
    /// </summary>
    public class ProfileFileTests : WorkingFolder
    {
        private readonly string _home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public ProfileFileTests()
        {
            // Dispose deletes this folder with everything in it, so the test stops here unless the
            // home folder is the one set aside for the test host.
            Assert.Equal("/tmp/TibcoQueueMonitor.Tests.home", _home);
        }

        public override void Dispose()
        {
            // The base class restores the working folder and deletes the temporary one first.
            // Removing the home folder afterwards means the next test again starts with no
            // profiles or hosts file, which FirstStartWritesTheDefaultHost relies on.
            base.Dispose();
            // Directory.Delete throws on a missing folder, and a test that writes nothing may
            // leave no home folder behind.
            if (Directory.Exists(_home))
            {
                Directory.Delete(_home, true);
            }
        }

        [Fact]
        public void FirstStartWritesTheDefaultHost()
        {
            // With no files yet, both readers give empty collections rather than throwing.
            Assert.Empty(TibcoAdminConfigurationManager.GetEmsServerProfiles());
            Assert.Empty(TibcoAdminConfigurationManager.GetHosts());

            TibcoAdminConfigurationManager.CreateHostsFile();

            ClientHost host = TibcoAdminConfigurationManager.GetHosts()["emsclient.tempuri.org"];
            Assert.Equal("EMS Test Client", host.FriendlyName);
            Assert.Equal("EMS Client", host.EnvironmentType);
        }

        [Fact]
        public void SavedProfilesAreReadBack()
        {
            List<EmsServerProfile> profiles = new List<EmsServerProfile>
            {
                new EmsServerProfile { ProfileName = "Dev", Hostname = "ems1", Port = "7222", User = "admin", Password = "secret" },
                new EmsServerProfile { ProfileName = "Prod", Hostname = "ems2", Port = "7243", User = "ops", Password = "other" }
            };
            // A working folder that no one may write to, as for an installed program.
            Environment.CurrentDirectory = "/proc";

            // The working folder cannot be written to, so this save and the reads after it can
            // pass only if the profiles file is kept somewhere else, such as the home folder.
            TibcoAdminConfigurationManager.SaveEmsServerProfiles(profiles);
            Dictionary<string, EmsServerProfile> saved = TibcoAdminConfigurationManager.GetEmsServerProfiles();
            EmsServerProfile read = saved["Prod"];
            Assert.Equal(2, saved.Count);
            Assert.Equal(new[] { "Prod", "ems2", "7243", "ops", "other" }, new[] { read.ProfileName, read.Hostname, read.Port, read.User, read.Password });

            // Saving the shorter list must replace the stored profiles rather than merge with
            // them, so only Dev is left.
            profiles.RemoveAt(1);
            TibcoAdminConfigurationManager.SaveEmsServerProfiles(profiles);
            Assert.Equal(new[] { "Dev" }, TibcoAdminConfigurationManager.GetEmsServerProfiles().Keys);
        }
    }

    public class ProfileAndSettingsTests
    {
        [Fact]
        public void ProfileEqualsMatchesByNameOrDisplayName()
        {
            EmsServerProfile profile = new EmsServerProfile { ProfileName = "Dev", Hostname = "ems1", Port = "7222", User = "admin" };

            // Equality goes by name alone: a bare name matches, and so does the display form "Name
            // (Hostname)", while a different name fails even when host, port and user all match.
            Assert.True(profile.Equals(new EmsServerProfile { ProfileName = "Dev" }));
            Assert.True(profile.Equals(new EmsServerProfile { ProfileName = "Dev (ems1)" }));
            Assert.False(profile.Equals(new EmsServerProfile { ProfileName = "Prod", Hostname = "ems1", Port = "7222", User = "admin" }));
        }

        [Fact]
        public void ProgramSettingsLoadTheOfflineGenerator()
        {
            // These are the values in the test project's program settings.
            Assert.False(TibcoAdminConfigurationManager.GetDebugModeFlag());
            Assert.Equal(60, TibcoAdminConfigurationManager.GetAutoRefreshInterval());

            Assembly asm = Assembly.Load(TibcoAdminConfigurationManager.GetOfflineDataAssemblyName());
            // The cast gives null if the named type does not implement the interface, and the next
            // line then throws, failing the test.
            IOfflineDataGenerator generator = asm.CreateInstance(TibcoAdminConfigurationManager.GetOfflineDataTypeName()) as IOfflineDataGenerator;

            Assert.True(generator.GenerateOfflineTestData().IsTestData);
        }
    }
}
