/*
 * Lists numeric command and reply codes in two ranges, 0x0001 to 0x0008 and 0x1000 to 0x1007.
 */
namespace Core.Networking
{
  public enum ServerCommand
  {
    //Other (no error)
    Unknow = 0x0001,
    OK = 0x0002,
    GetFile = 0x0003,
    CommitFile = 0x0004,
    Failed = 0x0005,
    NewXml = 0x0006,
    NewXmlGZ = 0x0007,
    GetUpdate = 0x0008,

    //Errors
    FileNotFoundErr = 0x1000,
    FilePositionErr = 0x1001,
    Skip = 0x1002,
    NoFile = 0x1003,
    MACVerificationError = 0x1004,
    SiteIdVerificationError = 0x1005,
    VersionVerificationError = 0x1006,

    ErrorMessage = 0x1007,
  }
}
