/*
 * Build item whose GetURL returns null for a null or empty Id and otherwise formats the Id into a
 * URL pattern.
 */
using System;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    public class Build : ItemsBase
    {
        public static string TargetProcessUrlFormat = "https://tp.example/TargetProcess2/Project/QA/Bug/View.aspx?BugID={0}";
        public override string GetURL()
        {
            if (String.IsNullOrEmpty(Id))
                return null;
            return String.Format(Story.TargetProcessUrlFormat, Id);
        }
    }
}
