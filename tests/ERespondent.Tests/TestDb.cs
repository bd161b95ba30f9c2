using System;
using System.IO;
using ERespondent.DAL;
using ERespondent.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ERespondent.Tests
{
    /// <summary>Points the program's settings at a new, empty database file.</summary>
    static class TestDb
    {
        public static DbAccess Fresh()
        {
            string file = Path.Combine(Path.GetTempPath(), "eresp-test-" + Guid.NewGuid().ToString("N") + ".db");
            Settings.Default.ConnectionDB = "Data Source=" + file + ";Schema=DAL/Schema.sql";
            return new DbAccess();
        }
    }
}
