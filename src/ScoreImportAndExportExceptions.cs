/// <summary>
/// Exception types whose messages are built from localized text: an unsupported file type on import
/// or export, and an unknown clef met by the MusicXML importer.
/// </summary>
public abstract class ExportAndImportException : System.Exception
{
    public ExportAndImportException( string message ) : base( message )
    {
    }
}

public class ImportUnsupportedFileTypeException : ExportAndImportException
{
    public ImportUnsupportedFileTypeException() : base(
        Language.Get( "msg-error-unsupported-file-type" ) + " " + Language.Get( "msg-import-failed" ) )
    {
    }
}

public class ExportUnsupportedFileTypeException : ExportAndImportException
{
    public ExportUnsupportedFileTypeException() : base(
        Language.Get( "msg-error-unsupported-file-type" ) + " " + Language.Get( "msg-export-failed" ) )
    {
    }
}

/// <summary>
/// Separate base from ExportAndImportException, so a catch for one does not catch the other.
/// </summary>
public abstract class MusicXMLImporterException : System.Exception
{
    public MusicXMLImporterException( string message ) : base( message )
    {
    }
}

public class UnknownClefException : MusicXMLImporterException
{
    /// <summary>
    /// The measure number fills the localized template, and the generic import-failed text is
    /// appended after a space.
    /// </summary>
    public UnknownClefException( int measureNumber ) : base( string.Format( Language.Get( "msg-error-importer-unknown-clef" ),
                                                             measureNumber ) + " " +
                                                             Language.Get( "msg-import-failed" ) )
    {
    }
}
