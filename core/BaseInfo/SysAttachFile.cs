/*
 * Declares the application's attachment entity, adding no members to SysAttachFileBase.
 */
using IwbZero.Authorization.Base.SystemInfo;

namespace WeOnlineApp.BaseInfo
{
    public class SysAttachFile : SysAttachFileBase
    {
    }
}
