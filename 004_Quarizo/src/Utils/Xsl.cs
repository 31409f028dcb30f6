using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Quarizo
{
    /// <summary>
    /// XSLT helpers.
    /// </summary>
    public static class Xsl
    {
        /// <summary>
        /// Transforms input with the stylesheet at xsltPath into output. parameters holds
        /// "name=value" pairs separated by ';' that become stylesheet parameters (may be null).
        /// </summary>
        public static void Transform(string xsltPath, XmlReader input, TextWriter output, string parameters)
        {
            var xslt = new XslCompiledTransform();
            xslt.Load(xsltPath, XsltSettings.Default, new XmlUrlResolver());
            var arguments = new XsltArgumentList();
            if (!String.IsNullOrEmpty(parameters))
            {
                foreach (string pair in parameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int i = pair.IndexOf('=');
                    if (i < 0)
                    {
                        throw new ArgumentException("XSLT parameters must be in the format \"name=value\"");
                    }
                    arguments.AddParam(pair.Substring(0, i).Trim(), String.Empty, pair.Substring(i + 1));
                }
            }
            xslt.Transform(input, arguments, output);
        }
    }
}
