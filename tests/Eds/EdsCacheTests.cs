/*
 * Checks the SQLite-backed EDS cache with two instances on one fresh directory. The racks, modules
 * and links that the first instance writes and disposes are read back by the second. The second
 * also shows that adding a rack with an existing key replaces its name, and that removing the rack
 * leaves GetRack null.
 */
using System.IO;
using Eds.DeviceNet;
using Xunit;

namespace SysaTix.Tests.EdsLibrary
{
    public class EdsCacheTests
    {
        [Fact]
        public void CacheKeepsRacksModulesAndFitsInSqlite()
        {
            string dir = Path.Combine(Path.GetTempPath(), "edscache_" + System.Guid.NewGuid().ToString("N"));
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            // PathToDb is static, so it must be set before any EdsCache is created; the GUID in
            // the directory name keeps runs apart.
            EdsCache.PathToDb = dir;
            var rack = new ElectronicKey(1, 12, 1, 1, 0);
            var module = new ElectronicKey(1, 13, 5, 2, 1);

            using (var cache = new EdsCache())
            {
                cache.AddRack(new EdsCache.Rack(rack, "Rack A", "Vendor"));
                cache.AddModule(new EdsCache.Module(module, "Module B", "Vendor"));
                cache.AddModuleToRacks(module, new[] { rack });
            }
            Assert.True(File.Exists(EdsCache.DBName));

            using (var cache = new EdsCache())
            {
                Assert.Equal("Module B", cache.Modules(rack)[0].ProductName);
                Assert.Equal(rack, cache.Racks(module)[0].Key);
                cache.AddRack(new EdsCache.Rack(rack, "Rack A2", "Vendor"));
                Assert.Equal("Rack A2", cache.GetAllRacks()[0].ProductName);
                cache.RemoveRack(rack);
                Assert.Null(cache.GetRack(rack));
            }
        }
    }
}
