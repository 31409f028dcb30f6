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

    /// <summary>
    /// Lets a module ask the host to pick a file or folder location.
    /// </summary>
    public interface IFileLocationRequestor
    {
        Boolean SupportsFileLocationRequesting
        {
            get;
            set;
        }

        event FileLocationRequestEventHandler FileLocationRequested;

        /// <summary>
        /// Raises the request; the handler writes the chosen location into the args.
        /// </summary>
        void OnFileLocationRequest(FileLocationRequestEventArgs args);

        /// <summary>
        /// Returns a Boolean, so callers should check whether the handler was accepted.
        /// </summary>
        Boolean RegisterFileLocationRequestHandler(FileLocationRequestEventHandler handler);
    }
}
