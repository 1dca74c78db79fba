' Stand-in for the Windows Installer automation interop (what a COM reference to msi.dll
' generates on Windows for the ProgID WindowsInstaller.Installer), with only the members the
' Deployment Tool calls. The GUIDs are Windows Installer's interface IDs, so the objects that
' Windows hands out for the ProgID cast to these interfaces. Nothing here implements them.
Imports System.Runtime.InteropServices

Namespace WindowsInstaller

    Public Enum MsiOpenDatabaseMode
        msiOpenDatabaseModeReadOnly = 0
        msiOpenDatabaseModeDirect = 2
    End Enum

    <Flags>
    Public Enum MsiTransformError
        msiTransformErrorNone = 0
        msiTransformErrorAddExistingRow = 1
        msiTransformErrorDeleteNonExistingRow = 2
        msiTransformErrorUpdateNonExistingRow = 16
    End Enum

    Public Enum MsiTransformValidation
        msiTransformValidationNone = 0
    End Enum

    Public Enum MsiReadStream
        msiReadStreamDirect = 3
    End Enum

    <ComImport, Guid("000C1090-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface Installer
        <DispId(1)> Function CreateRecord(Count As Integer) As Record
        <DispId(4)> Function OpenDatabase(DatabasePath As String, OpenMode As Object) As Database
    End Interface

    <ComImport, Guid("000C109D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface Database
        <DispId(3)> Function OpenView(Sql As String) As View
        <DispId(4)> Sub Commit()
        <DispId(8)> Function GenerateTransform(ReferenceDatabase As Database, TransformFile As String) As Boolean
        <DispId(10)> Sub ApplyTransform(TransformFile As String, ErrorConditions As MsiTransformError)
        <DispId(13)> Sub CreateTransformSummaryInfo(ReferenceDatabase As Database, TransformFile As String, ErrorConditions As MsiTransformError, Validation As MsiTransformValidation)
    End Interface

    <ComImport, Guid("000C109C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface View
        <DispId(1)> Sub Execute(Optional Params As Record = Nothing)
        <DispId(2)> Function Fetch() As Record
        <DispId(4)> Sub Close()
    End Interface

    <ComImport, Guid("000C1093-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface Record
        <DispId(1)> Default Property StringData(Field As Integer) As String
        <DispId(2)> Property IntegerData(Field As Integer) As Integer
        <DispId(3)> Sub SetStream(Field As Integer, FilePath As String)
        <DispId(4)> Function ReadStream(Field As Integer, Length As Integer, Format As MsiReadStream) As String
        <DispId(5)> ReadOnly Property DataSize(Field As Integer) As Integer
        <DispId(7)> Sub ClearData()
    End Interface

End Namespace
