' Opens Excel and deletes the PELLEZO Add-in's stray menus and command bar controls that were
' left behind after the add-in was removed. Run with: cscript.exe //NoLogo CleanEvreliaMenus.vbs
' Exits with 1 when Excel cannot be started.
Option Explicit

Dim pieces, xlApp, bar, ctrl, i, removed
pieces = Array("Data Curve Fit Creator", "DataCurveFitCreator", "PELLEZO")
removed = 0

Function IsAddinCaption(caption)
    Dim piece
    IsAddinCaption = False
    For Each piece In pieces
        If InStr(1, caption, piece, vbTextCompare) > 0 Then IsAddinCaption = True
    Next
End Function

On Error Resume Next
Set xlApp = CreateObject("Excel.Application")
If Err.Number <> 0 Then
    WScript.Echo "Could not start Excel: " & Err.Description
    WScript.Quit 1
End If
On Error GoTo 0

' controls are deleted from the last one back so that the indexes still to visit do not move
For Each bar In xlApp.CommandBars
    For i = bar.Controls.Count To 1 Step -1
        Set ctrl = bar.Controls(i)
        If IsAddinCaption(ctrl.Caption) Then
            ctrl.Delete
            removed = removed + 1
        End If
    Next
Next

' custom command bars of the add-in itself
For i = xlApp.CommandBars.Count To 1 Step -1
    Set bar = xlApp.CommandBars(i)
    If Not bar.BuiltIn And IsAddinCaption(bar.Name) Then
        bar.Delete
        removed = removed + 1
    End If
Next

xlApp.Quit
Set xlApp = Nothing
WScript.Echo "Removed " & removed & " stray PELLEZO Add-in menu entries from Excel."
WScript.Quit 0
