/*
 * Implements the "sign" command, which signs one ioc file, or every file matching a pattern in a
 * directory, with XML digital signatures. InnerExecute resolves the input and output paths and
 * calls SignIocFile for each file. SignIocFile loads the key from a certificate file or a named
 * RSA key container, builds data objects for a creation time and any name=value properties, and
 * hands them to XmlDigitalSignatureProcessor.SignXml. DescribeSignature summarises each element
 * that SignXml reports. KeyPassword is shared across files: once the user types it at the prompt,
 * it is kept and reused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Security.Cryptography.Xml;
using System.Xml;

using ElleRia.Utils;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Quarizo
{
    [CommandLineCommand("sign", Usage = "Signs an ioc file using a certificate with a private key")]
    public class SignCommand : CommandLineCommandBase
    {
        /// <summary>
        /// Formats digest bytes as text in DescribeSignature; a single instance serves every call.
        /// </summary>
        private Hex hex = new Hex(string.Empty);

        [CommandLineFileParameter("ioc", Usage = "Path to an ioc XML file", MustExist = true)]
        public string IocPath { get; set; }

        [CommandLineParameter("iocdir", Usage = "Directory containing multiple .ioc files to sign")]
        public string IocDir { get; set; }

        [CommandLineFileParameter("out", IsRequired = false, Usage = "The signed ioc XML file to create")]
        public string OutPath { get; set; }

        [CommandLineParameter("outdir", Usage = "Directory for signed .ioc files")]
        public string OutDir { get; set; }

        [CommandLineParameter("signediocext", AdvancedUsage = "Extension for signed .ioc files", DefaultValue=".signed.ioc")]
        public string SignedIocExtension { get; set; }

        [CommandLineParameter("iocpattern", AdvancedUsage="Pattern for ioc files", DefaultValue="*.ioc")]
        public string IocPattern { get; set; }

        [CommandLineParameter("recurse", AdvancedUsage="Recurse subdirectories when scanning for .ioc files")]
        public bool RecurseSubDirectories { get; set; }

        [CommandLineFileParameter("cert", Usage = "Path to an X509 certificate file containing the public key to include in the signature", IsRequired = false, MustExist = true)]
        public string CertPath { get; set; }

        [CommandLineParameter("prop", AdvancedUsage = "Specifies a name=value property to embed in the signature", AllowMultiple = true)]
        public string[] SignatureProperties { get; set; }

        /// <summary>
        /// The select XPath, its prefix and its namespace are passed to SignXml together, and the
        /// default XPath uses the default prefix, so changing one of them usually means changing
        /// the others.
        /// </summary>
        [CommandLineParameter("select", AdvancedUsage = "XPath selecting elements to sign", DefaultValue = "//mioc:ioc", IsRequired = false)]
        public string ElementsXPath { get; set; }

        [CommandLineParameter("selectprefix", AdvancedUsage = "Prefix for element XPath", DefaultValue = "mioc", IsRequired = false)]
        public string ElementsXPathPrefix { get; set; }

        [CommandLineParameter("selectns", AdvancedUsage = "Namespace for element XPath", DefaultValue = "http://schemas.quarizo.com/2010/ioc", IsRequired = false)]
        public string ElementsXPathNamespace { get; set; }

        [CommandLineParameter("idattr", AdvancedUsage = "Local name of ID attribute", DefaultValue = "id", IsRequired = false)]
        public string IdAttribute { get; set; }

        [CommandLineParameter("idattrns", AdvancedUsage = "Namespace of ID attribute", DefaultValue = "", IsRequired = false)]
        public string IdAttributeNamespace { get; set; }

        /// <summary>
        /// Null opens the certificate file without a password, and an empty string makes
        /// SignIocFile prompt for one.
        /// </summary>
        [CommandLineParameter("pass", IsRequired = false)]
        public string KeyPassword { get; set; }

        /// <summary>
        /// Wraps a single element &lt;name&gt;value&lt;/name&gt; in a DataObject with no id, MIME
        /// type or encoding. Each call creates its own XmlDocument. CreateElement throws if name is
        /// not a valid XML element name.
        /// </summary>
        public static DataObject CreateDataObject(string name, string value)
        {
            var doc = new XmlDocument();

            var element = doc.CreateElement(name);
            element.InnerText = value;

            return new DataObject(null, null, null, element);
        }

        private const string ReferenceXPathFormat = "//{0}:Reference/@URI";
        private const string ReferenceDigestXPathFormat = "//{0}:Reference/{0}:DigestValue";
        private const string ReferenceDigestMethodXPathFormat = "//{0}:Reference/{0}:DigestMethod/@Algorithm";

        /// <summary>
        /// Returns "URI method:hexdigest" when the Reference, its DigestValue and its DigestMethod
        /// are all found. It returns only the URI when just the Reference is found, and null
        /// otherwise. The Base64 digest text is decoded to bytes before it is formatted as hex.
        /// </summary>
        protected virtual string DescribeSignature(XmlElement xe)
        {
            var xnm = new XmlNamespaceManager(xe.OwnerDocument.NameTable);
            string prefix = xnm.LookupPrefix(SignedXml.XmlDsigNamespaceUrl);

            // A fresh manager has no mapping for the XML-DSig namespace, so "xmldsig" is
            // registered as its prefix before the queries are built.
            while (prefix == null)
            {
                xnm.AddNamespace("xmldsig", SignedXml.XmlDsigNamespaceUrl);
                prefix = xnm.LookupPrefix(SignedXml.XmlDsigNamespaceUrl);
            }

            var reference = xe.SelectSingleNode(String.Format(ReferenceXPathFormat, prefix), xnm);
            var digest = xe.SelectSingleNode(String.Format(ReferenceDigestXPathFormat, prefix), xnm);
            var digestmethod = xe.SelectSingleNode(String.Format(ReferenceDigestMethodXPathFormat, prefix), xnm);
            if ((reference != null) && (digest != null) && (digestmethod != null))
            {
                string method = digestmethod.Value;
                var methodName = StringUtils.Between(method, "#", null);

                var digestValue = Convert.FromBase64String(digest.InnerText);
                var digestHex = hex.GetHex(digestValue, 0, digestValue.Length);
                return string.Format("{0} {1}:{2}", reference.Value, methodName, digestHex);
            }
            else if (reference != null)
            {
                return reference.Value;
            }

            return null;
        }

        /// <summary>
        /// Signs one file. When outpath is null or empty, the output goes beside the input, e.g.
        /// "data.ioc" with ".signed.ioc" becomes "data.signed.ioc".
        /// </summary>
        public virtual void SignIocFile(string iocpath, string outpath)
        {
            if (String.IsNullOrEmpty(outpath))
            {
                outpath = Path.ChangeExtension(iocpath, this.SignedIocExtension);
            }

            AsymmetricAlgorithm key = null;
            KeyInfo keyInfo = null;
            if (CertPath != null)
            {
                X509Certificate2 certificate = null;
                if (KeyPassword != null)
                {
                    // The prompted password is stored back into KeyPassword, so in directory mode
                    // the user is asked once and later files reuse it.
                    if (KeyPassword == string.Empty)
                    {
                        KeyPassword = ConsoleUtils.ReadSecretInsecure(string.Format("Private Key Password for {0}: ", CertPath));
                    }

                    certificate = new X509Certificate2(CertPath, KeyPassword);
                }
                else
                {
                    certificate = new X509Certificate2(CertPath);
                }

                // The KeyInfo identifies the certificate only by issuer and serial number. It is
                // built before the private-key check, which still aborts the file.
                keyInfo = new KeyInfo();
                var keyInfoData = new KeyInfoX509Data();
                keyInfoData.AddIssuerSerial(certificate.Issuer, certificate.GetSerialNumberString());
                keyInfo.AddClause(keyInfoData);

                if (!certificate.HasPrivateKey)
                {
                    throw new ArgumentException("No private key found in " + CertPath);
                }

                key = certificate.PrivateKey;

                this.WriteLine(1, "Using certificate \"{0}\" [{1}]", certificate.Issuer, certificate.SerialNumber);
            }
            else
            {
                // Without a certificate, the key comes from a named CSP key container, which
                // persists the key between runs, so repeated runs sign with the same RSA key.
                // keyInfo stays null in this case.
                key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = "XML_DSIG_RSA_KEY" });
            }

            var objects = new List<DataObject>();
            // Every signature carries a Created object holding the current UTC time in the
            // sortable "s" format.
            objects.Add(CreateDataObject("Created", DateTime.UtcNow.ToString("s")));
            if (SignatureProperties != null)
            {
                foreach (var s in SignatureProperties)
                {
                    // Only parts[0] and parts[1] are used, so "k=a=b" stores the value "a"; a
                    // string with no '=' throws.
                    var parts = s.Split('=');
                    if (parts.Length < 2)
                    {
                        throw new ArgumentException("Properties must be in the format \"name=value\"");
                    }

                    var name = parts[0];
                    var value = parts[1];

                    objects.Add(CreateDataObject(name, value));
                }
            }

            var processor = new XmlDigitalSignatureProcessor();
            int i = 0;
            // SignXml yields each element it signed, and the loop counts them as it reports them.
            foreach (var selected in processor.SignXml(key, keyInfo, iocpath, outpath, ElementsXPath, ElementsXPathPrefix, ElementsXPathNamespace, IdAttribute, IdAttributeNamespace, objects.ToArray()))
            {
                i++;

                this.WriteLine(2, "Added\n{0}\n", selected.InnerXml);
                this.WriteLine("Signed {0}", this.DescribeSignature(selected));
            }
            this.WriteLine(1, "{0} elements signed.", i);
        }

        protected override void InnerExecute()
        {

            // Rejects the run unless IsOnlyOneNotNullOrEmpty accepts IocPath and IocDir together;
            // the message says giving both is not allowed.
            if (!IsOnlyOneNotNullOrEmpty(new object[] { IocPath, IocDir }))
            {
                throw new CommandLineException("Specify path or directory for ioc files, not both") { Instance = this };
            }
            
            var targets = new List<string>();

            if (!String.IsNullOrEmpty(IocDir))
            {
                // RecurseSubDirectories switches the search between the top folder only and all
                // subfolders. The matched paths are signed after the branch.
                var files = Directory.GetFiles(IocDir, IocPattern, this.RecurseSubDirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

                targets.AddRange(files);
            }
            else
            {
                // A single file is signed to OutPath (or beside it with SignedIocExtension).
                SignIocFile(IocPath, OutPath);
            }

            foreach (var target in targets)
            {
                // With OutDir set, "sub/data.ioc" is written as "data.signed.ioc" inside OutDir.
                // With OutDir empty, passing null lets SignIocFile place the output beside the
                // input.
                var output = String.IsNullOrEmpty(OutDir) ? null : Path.Combine(OutDir, Path.ChangeExtension(Path.GetFileName(target), SignedIocExtension));

                SignIocFile(target, output);
            }
        }
    }
}
