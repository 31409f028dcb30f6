/*
 * Enumerates the audit script kinds: empty, standard, quick, complete and Compromise.
 */
using System.Xml.XPath;
using System.Xml.Schema;

using log4net;
using ElleRia.Utils;

namespace BelbeVia.Data
{
    public enum AuditScriptType
    {
        EmptyScript,
        StandardScript,
        QuickScript,
        CompleteScript,
        Compromise
    }
}
