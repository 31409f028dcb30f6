using System;
using System.Collections.Generic;

namespace Quarizo
{
    /// <summary>
    /// A list of MIME types.
    /// </summary>
    [Serializable]
    public class MimeTypeList : List<string>
    {
    }
}
