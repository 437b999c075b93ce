using System;
using System.IO;
using Serilog.Core;
using Terminal.Sdk.Extensions;
using Xunit;

namespace Terminal.Sdk.Tests
{
    public class DirectoryHelperTests
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        [Fact]
        public void CreateDirectoryRecursivelyMakesNestedPathAndRefusesEmptyOne()
        {
            var path = Path.Combine(_root, "a", "b", "c");

            DirectoryHelper.CreateDirectoryRecursively(path);

            Assert.True(Directory.Exists(path));
            Assert.Throws<ArgumentException>(() => DirectoryHelper.CreateDirectoryRecursively(""));
        }

        [Fact]
        public void ClearReadOnlyDeepClearsNestedFiles()
        {
            var file = Path.Combine(_root, "sub", "deeper", "file.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "x");
            File.SetAttributes(file, FileAttributes.ReadOnly);

            DirectoryHelper.ClearReadOnlyDeep(new DirectoryInfo(_root));

            Assert.False(File.GetAttributes(file).HasFlag(FileAttributes.ReadOnly));
        }

        [Fact]
        public void TryCreateDirectoryWithFullAccessLeavesDirectory()
        {
            DirectoryHelper.TryCreateDirectoryWithFullAccess(_root, Logger.None);

            Assert.True(Directory.Exists(_root));
        }
    }
}
