using System;

namespace BelbeVia
{
    /// <summary>
    /// Picker mode: OpenDirectory selects a folder rather than a file.
    /// </summary>
    public enum FileLocationRequestType
    {
        OpenFile,
        OpenDirectory,
        SaveFile
    }

    public delegate void FileLocationRequestEventHandler(Object obj, FileLocationRequestEventArgs args);
}
