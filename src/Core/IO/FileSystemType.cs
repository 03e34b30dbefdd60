/*
 * Which file system a path belongs to: physical, project, assets, user data or system data.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.IO
{
    [ComVisible(false)]
    public enum FileSystemType
    {
        Physical, Project, Assets, UserData, SystemData
    }
}
