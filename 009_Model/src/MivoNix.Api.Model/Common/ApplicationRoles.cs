/*
 * User roles with fixed numbers, from User at 0 up to MasterAdmin at 3.
 */
namespace MivoNix.Api.Model.Common;

public enum ApplicationRoles
{
    User = 0,
    Internal = 1,
    Admin = 2,
    MasterAdmin = 3
}
