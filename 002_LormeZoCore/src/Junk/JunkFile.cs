/*
 * A plain value struct holding a file path, its size and a root path.
 */
using System.IO;
using LormeZo.Core.Localization;
using LormeZo.Core.Util;
using Microsoft.Win32;

namespace LormeZo.Core.Junk
{
    public struct JunkFile { public string Path; public long Size; public string Root; }
}
