' Runs the command given as arguments with administrator rights (User Account Control asks the user).
If WScript.Arguments.Count = 0 Then
    WScript.Echo "Usage: elevate.vbs command [arguments]"
    WScript.Quit 1
End If
Dim command, arguments, i
command = WScript.Arguments(0)
arguments = ""
For i = 1 To WScript.Arguments.Count - 1
    arguments = arguments & " """ & WScript.Arguments(i) & """"
Next
CreateObject("Shell.Application").ShellExecute command, arguments, "", "runas", 1
