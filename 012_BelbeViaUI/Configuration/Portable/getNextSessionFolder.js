// Prints the next free session folder, Sessions\AnalysisSession<n> beside this script, after creating it.
var fso = new ActiveXObject("Scripting.FileSystemObject");
var root = fso.GetParentFolderName(WScript.ScriptFullName);
var sessions = fso.BuildPath(root, "Sessions");
if (!fso.FolderExists(sessions)) {
    fso.CreateFolder(sessions);
}
var n = 1;
while (fso.FolderExists(fso.BuildPath(sessions, "AnalysisSession" + n))) {
    n++;
}
var session = fso.BuildPath(sessions, "AnalysisSession" + n);
fso.CreateFolder(session);
fso.CreateFolder(fso.BuildPath(session, "Audits"));
WScript.Echo(session);
