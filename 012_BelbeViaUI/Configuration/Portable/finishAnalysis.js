// Writes <session folder>\<folder name>.mans after a collection: an XML pointer naming the audit the agent
// wrote under Audits (and the IOCs folder of the collector, when there is one). Opening it in the analysis
// program loads the audit into a new session at that place.
if (WScript.Arguments.length < 1) {
    WScript.Echo("Usage: finishAnalysis.js <session folder>");
    WScript.Quit(1);
}
var fso = new ActiveXObject("Scripting.FileSystemObject");
var session = fso.GetAbsolutePathName(WScript.Arguments(0));
var audits = fso.GetFolder(fso.BuildPath(session, "Audits"));
var result = null;
for (var e = new Enumerator(audits.SubFolders); !e.atEnd(); e.moveNext()) {
    result = e.item();
}
if (result == null) {
    WScript.Echo("No audit was written under " + audits.Path);
    WScript.Quit(1);
}
var root = fso.GetParentFolderName(WScript.ScriptFullName);
var xml = "<RedlineSession>\r\n  <AuditPath>Audits\\" + result.Name + "</AuditPath>\r\n";
if (fso.FolderExists(fso.BuildPath(root, "IOCs"))) {
    xml += "  <IocPath>" + fso.BuildPath(root, "IOCs") + "</IocPath>\r\n";
}
xml += "</RedlineSession>\r\n";
var file = fso.CreateTextFile(fso.BuildPath(session, fso.GetFileName(session) + ".mans"), true);
file.Write(xml);
file.Close();
WScript.Echo("Analysis session file: " + fso.BuildPath(session, fso.GetFileName(session) + ".mans"));
