/*
 * Builds a fixed catalog of six removable Windows folder groups as SlimComponent objects, then
 * measures how much disk space each one uses. BuildComponents resolves the paths from the current
 * Windows folder and the shared media folders, and leaves Bytes at 0 and Present false. The caller
 * must pass each component to Measure before those two fields mean anything. Measure sums the
 * sizes of the files under every existing path. Nothing here deletes anything; SafeDefault and
 * RequiresAdmin are only data handed to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LormeZo.Core.Engine;

/// <summary>One removable Windows component for the System-Slim panel.</summary>
public sealed class SlimComponent
{
    /// <summary>
    /// The identity and display text are init-only; only Bytes and Present change after
    /// construction.
    /// </summary>
    public string Id { get; init; } = "";
    public string Glyph { get; init; } = "";
    public string Name { get; init; } = "";
    public string Description { get; init; } = "";
    public string Suggestion { get; init; } = "";
    /// <summary>True when the default is to remove.</summary>
    public bool SafeDefault { get; init; }
    public bool RequiresAdmin { get; init; }
    /// <summary>
    /// One component can span several folders; the wallpapers entry lists two.
    /// </summary>
    public List<string> Paths { get; init; } = new();
    /// <summary>
    /// Settable because Measure writes these after the object is built.
    /// </summary>
    public long Bytes { get; set; }
    public bool Present { get; set; }
}

/// <summary>Enumerates and measures the removable-components list.</summary>
public static class SystemSlimService
{
    /// <summary>
    /// Returns a new list on each call, so measurement results are never shared between calls.
    /// </summary>
    public static List<SlimComponent> BuildComponents()
    {
        var win = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        // Only the update cache and Delivery Optimization entries default to removal. Windows.old
        // sits at the root of the drive that holds Windows, with "C:\" used when no root can be
        // found.
        return new List<SlimComponent>
        {
            new()
            {
                Id = "update-cache", Glyph = "\uE896",
                Name = "Windows Update Cache",
                Description = "Update files no longer needed after Windows has updated.",
                Suggestion = "Remove", SafeDefault = true, RequiresAdmin = true,
                Paths = [Path.Combine(win, "SoftwareDistribution", "Download")],
            },
            new()
            {
                Id = "delivery-opt", Glyph = "\uE896",
                Name = "Delivery Optimization Files",
                Description = "Cached update pieces shared with other PCs on your network.",
                Suggestion = "Remove", SafeDefault = true, RequiresAdmin = true,
                Paths = [Path.Combine(win, "SoftwareDistribution", "DeliveryOptimization")],
            },
            new()
            {
                Id = "help-docs", Glyph = "\uE8A5",
                Name = "Windows Help Documentation",
                Description = "Offline Windows guides. Help still works online.",
                Suggestion = "Remove if not used", SafeDefault = false, RequiresAdmin = true,
                Paths = [Path.Combine(win, "Help")],
            },
            new()
            {
                Id = "wallpapers", Glyph = "\uE91B",
                Name = "Default Windows Wallpapers",
                Description = "Safe to remove if you only use your own desktop backgrounds.",
                Suggestion = "Remove if not used", SafeDefault = false, RequiresAdmin = true,
                Paths =
                [
                    Path.Combine(win, "Web", "Wallpaper"),
                    Path.Combine(win, "Web", "4K"),
                ],
            },
            new()
            {
                Id = "sample-media", Glyph = "\uE8B9",
                Name = "Sample Media",
                Description = "Bundled sample pictures and videos.",
                Suggestion = "Remove if not used", SafeDefault = false, RequiresAdmin = true,
                Paths =
                [
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures),
                                 "Sample Pictures"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos),
                                 "Sample Videos"),
                ],
            },
            new()
            {
                Id = "windows-old", Glyph = "\uE7BA",
                Name = "Previous Windows Installation (Windows.old)",
                Description = "The old Windows kept after an upgrade. Removing prevents rollback.",
                Suggestion = "Remove if not used", SafeDefault = false, RequiresAdmin = true,
                Paths = [Path.Combine(Path.GetPathRoot(win) ?? "C:\\", "Windows.old")],
            },
        };
    }

    /// <summary>Fills Bytes and Present for one component by enumerating its paths.</summary>
    public static void Measure(SlimComponent c)
    {
        // A path that does not exist is skipped. Present is true if at least one path exists, even
        // an empty one. For example, if Web\Wallpaper holds 10 MB and Web\4K is missing, Present
        // is true and Bytes is 10 MB.
        long bytes = 0;
        bool any = false;
        foreach (var p in c.Paths)
        {
            if (!Directory.Exists(p)) continue;
            any = true;
            bytes += DirectorySize(p);
        }
        c.Bytes = bytes;
        c.Present = any;
    }

    private static long DirectorySize(string path)
    {
        long total = 0;
        // Reparse points are skipped so junctions and links are not followed into other trees or
        // counted twice. IgnoreInaccessible skips folders that cannot be opened.
        var opts = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint,
        };
        // The outer catch stops the walk if enumeration fails partway and keeps the partial total.
        // The inner catch skips a file whose length cannot be read, for example one that was
        // deleted mid-walk.
        try
        {
            foreach (var f in Directory.EnumerateFiles(path, "*", opts))
                try { total += new FileInfo(f).Length; } catch { }
        }
        catch { }
        return total;
    }
}
