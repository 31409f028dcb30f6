/*
 * Task item whose GetURL returns null for a null or empty Id and otherwise formats the Id into its
 * own public, mutable URL pattern.
 */
using System;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    public class Task : ItemsBase
    {
        public static string TargetProcessUrlFormat = "https://tp.example/TargetProcess2/Project/QA/Task/View.aspx?TaskID={0}";
        public override string GetURL()
        {
            if (String.IsNullOrEmpty(Id))
                return null;
            return String.Format(TargetProcessUrlFormat, Id);
        }
    }
}
