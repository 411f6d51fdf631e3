/*
 * Creates a GUID-named folder in the temp path, returning its full path.
 */
using System;
using System.IO;

namespace Jalsalix.Setup.Tests
{
    internal static class TempFolder
    {
        public static string Create() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }
}
