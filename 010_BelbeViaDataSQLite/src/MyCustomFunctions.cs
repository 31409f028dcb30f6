/*
 * Makes .NET code callable from SQL as scalar functions: each class carries a SQLiteFunction
 * attribute giving the SQL name and argument count, and its Invoke receives the SQL arguments as
 * an object array and returns the value SQLite uses as the result. Two path functions share
 * GetNormalizedPath, which strips surrounding quotes, cuts anything after whitespace in the
 * extension and upper-cases the result. The "if valid" variant repeats those steps only for
 * non-empty, rooted paths that FileInfo accepts. In every path function an exception yields null,
 * which SQL sees as NULL.
 */
using ElleRia.Converters;

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;

using System.Data.SQLite;

namespace BelbeVia.Data.SQLite
{
    /// <summary>
    /// Custom SQLite function for REGEXP
    /// </summary>
    [SQLiteFunction(Name = "REGEXP", FuncType = FunctionType.Scalar, Arguments = 2)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Inherited from SQLiteFunction - no point in reimplementing something that was not correct in the first place. See http://msdn.microsoft.com/en-us/library/system.idisposable(v=vs.80).aspx", Scope = "type")]
    public class MyRegEx : SQLiteFunction
    {
        /// <summary>
        /// <see cref="T:System.Data.SQLite.SQLiteFunction"/>
        /// </summary>
        public override object Invoke(object[] args)
        {
            // SQLite turns "X REGEXP Y" into regexp(Y, X), so args[0] is the pattern and args[1]
            // is the text being tested.
            return System.Text.RegularExpressions.Regex.IsMatch(Convert.ToString(args[1]), Convert.ToString(args[0]));
        }
    }

    /// <summary>
    /// Custom SQLite function for byte conversion.
    /// </summary>
    [SQLiteFunction(Name = "TOBYTES", FuncType = FunctionType.Scalar, Arguments = 1)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Inherited from SQLiteFunction - no point in reimplementing something that was not correct in the first place. See http://msdn.microsoft.com/en-us/library/system.idisposable(v=vs.80).aspx", Scope = "type")]
    public class MyByteConvert : SQLiteFunction
    {
        /// <summary>
        /// One static converter instance serves every call of this function.
        /// </summary>
        public static FormattedByteSizeConverter ByteConverter = new FormattedByteSizeConverter();

        /// <summary>
        /// <see cref="T:System.Data.SQLite.SQLiteFunction"/>
        /// </summary>
        public override object Invoke(object[] args)
        {
            // The raw SQL value is passed with no target type, parameter or culture, so the
            // converter alone decides the formatting.
            return ByteConverter.Convert(args[0], null, null, null);
        }
    }

    /// <summary>
    /// Custom SQLite normalized path creator.
    /// </summary>
    [SQLiteFunction(Name = "MAKENORMALIZEDPATH", FuncType = FunctionType.Scalar, Arguments = 2)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Inherited from SQLiteFunction - no point in reimplementing something that was not correct in the first place. See http://msdn.microsoft.com/en-us/library/system.idisposable(v=vs.80).aspx", Scope = "type")]
    public class MyNormalizedPathCreator : SQLiteFunction
    {
        /// <summary>
        /// <see cref="T:System.Data.SQLite.SQLiteFunction"/>
        /// </summary>
        public override object Invoke(object[] args)
        {
            // Joins directory and file name before normalizing, e.g. ("C:\dir", "a.txt") gives
            // "C:\dir\a.txt" and then "C:\DIR\A.TXT"; if args[1] is rooted, Path.Combine returns
            // args[1] alone.
            return GetNormalizedPath(Path.Combine(Convert.ToString(args[0]), Convert.ToString(args[1])));
        }

        /// <summary>
        /// Public so MyNormalizedPathGetter can reuse it; there the single argument goes straight in,
        /// without any Combine step.
        /// </summary>
        public string GetNormalizedPath(string path)
        {
            try
            {

                string retVal = path;
                if (!string.IsNullOrEmpty(retVal))
                {
                    // Removes every leading and trailing double quote, so a quoted command-line
                    // path such as "\"C:\a b.exe\"" loses its quotes.
                    retVal = retVal.TrimStart(new[] { '"' }).TrimEnd(new[] { '"' });
                }

                // Split() with no separators splits on whitespace, so only the text before the
                // first space is kept in the extension: "C:\dir\app.exe /s" has extension ".exe
                // /s", which becomes ".exe", giving "C:\dir\app.exe".
                if (Path.HasExtension(retVal))
                {
                    retVal = Path.Combine(Path.GetDirectoryName(retVal), Path.GetFileNameWithoutExtension(retVal) + Path.GetExtension(retVal).Split()[0]);
                }

                // Upper-casing with the current culture makes paths that differ only in letter
                // case produce the same string. A null path reaches this line and throws, so it
                // ends as null.
                return retVal.ToUpper();

            }
            catch (System.Exception)
            {
                
            }

            // Reached only after an exception, such as Path.Combine getting a null directory name,
            // so a bad path becomes SQL NULL instead of failing the query.
            return null;
        }
    }

    /// <summary>
    /// Custom SQLite normalized path getter for a single path.
    /// </summary>
    [SQLiteFunction(Name = "GETNORMALIZEDPATH", FuncType = FunctionType.Scalar, Arguments = 1)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Inherited from SQLiteFunction - no point in reimplementing something that was not correct in the first place. See http://msdn.microsoft.com/en-us/library/system.idisposable(v=vs.80).aspx", Scope = "type")]
    public class MyNormalizedPathGetter : MyNormalizedPathCreator
    {
        /// <summary>
        /// <see cref="T:System.Data.SQLite.SQLiteFunction"/>
        /// </summary>
        public override object Invoke(object[] args)
        {
            // The single argument is normalized as given, with no Combine step.
            return GetNormalizedPath(Convert.ToString(args[0]));
        }
    }

    [SQLiteFunction(Name = "GETNORMALIZEDPATHIFVALID", FuncType = FunctionType.Scalar, Arguments = 1)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Inherited from SQLiteFunction - no point in reimplementing something that was not correct in the first place. See http://msdn.microsoft.com/en-us/library/system.idisposable(v=vs.80).aspx", Scope = "type")]
    public class MyValidNormalizedPathCreator : SQLiteFunction
    {
        /// <summary>
        /// <see cref="T:System.Data.SQLite.SQLiteFunction"/>
        /// </summary>
        public override object Invoke(object[] args)
        {
            return GetNormalizedPathIfValid(Convert.ToString(args[0]));
        }

        /// <summary>
        /// Validity is checked after quote trimming but before the extension cut, so a path still
        /// carrying trailing arguments is what IsValidPath sees.
        /// </summary>
        private string GetNormalizedPathIfValid(string path)
        {
            try
            {

                string retVal = path;
                if (!string.IsNullOrEmpty(retVal))
                {
                    retVal = retVal.TrimStart(new[] { '"' }).TrimEnd(new[] { '"' });
                }

                //Make sure path is valid.
                if (IsValidPath(retVal))
                {
                    if (Path.HasExtension(retVal))
                    {
                        retVal = Path.Combine(Path.GetDirectoryName(retVal), Path.GetFileNameWithoutExtension(retVal) + Path.GetExtension(retVal).Split()[0]);
                    }
                    return retVal.ToUpper();
                }

                //If not - return null.
                return null;

            }
            catch (System.Exception)
            {

            }

            return null;
        }

        [DebuggerStepThrough]
        private bool IsValidPath(string path)
        {

            // A null or empty path is rejected at once, so the caller returns null.
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            try
            {
                // The FileInfo is only built to see whether its constructor throws for a path the
                // runtime will not accept; the object itself is not used.
                FileInfo f = new FileInfo(path);
            }
            catch (System.Exception)
            {
                return false;
            }

            // Only rooted paths pass, e.g. "C:\x\y.txt" or "\x"; a relative path like "dir\y.txt"
            // gives false and so a null result.
            return false || Path.IsPathRooted(path);
        }
    }

    /// <summary>
    /// Custom SQLite function for Hex conversion.
    /// </summary>
    [SQLiteFunction(Name = "TOHEX", FuncType = FunctionType.Scalar, Arguments = 1)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Inherited from SQLiteFunction - no point in reimplementing something that was not correct in the first place. See http://msdn.microsoft.com/en-us/library/system.idisposable(v=vs.80).aspx", Scope = "type")]
    public class MyHexConvert : SQLiteFunction
    {
        /// <summary>
        /// A single static instance is shared by all calls of TOHEX.
        /// </summary>
        public static HexConverter HexConverter = new HexConverter();

        /// <summary>
        /// <see cref="T:System.Data.SQLite.SQLiteFunction"/>
        /// </summary>
        public override object Invoke(object[] args)
        {
            return HexConverter.Convert(args[0], null, null, null);
        }
    }
    
    /// <summary>
    /// Custom SQLite function for numeric formatting.
    /// </summary>
    [SQLiteFunction(Name = "TONUMERIC", FuncType = FunctionType.Scalar, Arguments = 1)]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Inherited from SQLiteFunction - no point in reimplementing something that was not correct in the first place. See http://msdn.microsoft.com/en-us/library/system.idisposable(v=vs.80).aspx", Scope = "type")]
    public class MyNumericConvert : SQLiteFunction
    {
        /// <summary>
        /// <see cref="T:System.Data.SQLite.SQLiteFunction"/>
        /// </summary>
        public override object Invoke(object[] args)
        {
            // "n0" adds group separators and rounds to no decimals using the current culture, e.g.
            // 1234567.8 gives "1,234,568" under en-US. A string argument is returned unchanged
            // because strings ignore the format.
            return string.Format("{0:n0}", args[0]);
        }
    }

}
