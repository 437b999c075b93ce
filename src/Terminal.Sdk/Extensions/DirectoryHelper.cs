using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Serilog;

namespace Terminal.Sdk.Extensions
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Recurses depth-first, so every nested directory and the files directly inside it are
        /// reset. A missing or inaccessible directory throws and stops the walk.
        /// </summary>
        public static void ClearReadOnlyDeep(DirectoryInfo parentDirectory)
        {
            ClearReadOnly(parentDirectory);
            parentDirectory.GetDirectories().ToList().ForEach(i =>
            {
                ClearReadOnlyDeep(i);
            });
        }

        private static void ClearReadOnly(DirectoryInfo parentDirectory)
        {
            // Normal replaces all attributes, including Hidden and System, not only ReadOnly.
            parentDirectory.Attributes = FileAttributes.Normal;
            parentDirectory.GetFiles().ToList().ForEach(i =>
            {
                i.Attributes = FileAttributes.Normal;
            });
        }

        /// <summary>
        /// Throws on null or empty. Returns early once an existing ancestor is reached. Then it
        /// creates each missing level from the top down.
        /// </summary>
        public static void CreateDirectoryRecursively(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Path cannot be null or empty.", nameof(path));
            }

            if (Directory.Exists(path))
            {
                return;
            }

            var parentPath = Path.GetDirectoryName(path);
            // The root has no parent, which ends the recursion.
            if (!string.IsNullOrEmpty(parentPath))
            {
                CreateDirectoryRecursively(parentPath);
            }

            Directory.CreateDirectory(path);
        }


        /// <summary>
        /// Any failure is logged and swallowed, so callers get no signal that the directory or its
        /// rights are missing.
        /// </summary>
        public static void TryCreateDirectoryWithFullAccess(string directoryPath, ILogger logger)
        {
            try
            {
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // Rights are granted first, so the recursive attribute pass below runs with full
                // control in place.
                SetFullAccessRights(directoryPath);
                RemoveReadOnlyAttribute(directoryPath);
            }
            catch (Exception ex)
            {
                logger.Error(ex, ex.Message);
            }
        }

        private static void SetFullAccessRights(string directoryPath)
        {
            var directoryInfo = Directory.GetAccessControl(directoryPath);
            var everyoneFullControl = false;

            var accessRules =
                directoryInfo.GetAccessRules(true, true, typeof(NTAccount));

            // HasFlag needs every FullControl bit, so narrower grants do not count. The early exit
            // keeps repeated calls from adding duplicate rules.
            foreach (FileSystemAccessRule rule in accessRules)
            {
                if (rule.AccessControlType == AccessControlType.Allow &&
                    rule.FileSystemRights.HasFlag(FileSystemRights.FullControl))
                {
                    if (rule.IdentityReference.Value == "Everyone")
                    {
                        everyoneFullControl = true;
                        break;
                    }
                }
            }

            if (!everyoneFullControl)
            {
                // WorldSid with both inherit flags extends the grant to all subfolders and files.
                directoryInfo.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                Directory.SetAccessControl(directoryPath, directoryInfo);
            }
        }

        private static void RemoveReadOnlyAttribute(string directoryPath)
        {
            var directoryInfo = new DirectoryInfo(directoryPath);
            RemoveAttribute(directoryInfo);

            foreach (FileInfo file in directoryInfo.GetFiles("*", SearchOption.AllDirectories))
            {
                RemoveAttribute(file);
            }

            foreach (DirectoryInfo dir in directoryInfo.GetDirectories("*", SearchOption.AllDirectories))
            {
                RemoveAttribute(dir);
            }
        }

        /// <summary>
        /// Only the ReadOnly bit is cleared. Other attributes are kept.
        /// </summary>
        private static void RemoveAttribute(FileSystemInfo fileSystemInfo)
        {
            if ((fileSystemInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                fileSystemInfo.Attributes &= ~FileAttributes.ReadOnly;
            }
        }
    }
}
