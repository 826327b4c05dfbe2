/*
 * Option enums for an FTP client, covering data connection mode, transfer data type, encryption
 * mode and listed object kind; the zero member of each enum is its default value.
 */
namespace System.Net.FtpClient
{
    public enum FtpDataConnectionType
    {
        AutoPassive = 0,
        PASV = 1,
        PASVEX = 2,
        EPSV = 3,
        AutoActive = 4,
        PORT = 5,
        EPRT = 6
    }

    public enum FtpDataType
    {
        ASCII = 0,
        Binary = 1
    }

    public enum FtpEncryptionMode
    {
        None = 0,
        Implicit = 1,
        Explicit = 2
    }

    public enum FtpFileSystemObjectType
    {
        File = 0,
        Directory = 1,
        Link = 2
    }
}
