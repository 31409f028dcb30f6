/*
 * Exposes a settable analysis session and an event for session changes.
 */
using System;

namespace BelbeVia.UI.Commands
{
    public interface ISessionCommandLineCommand
    {
        AnalysisSession Session { get; set; }
        event EventHandler SessionChanged;
    }
}
