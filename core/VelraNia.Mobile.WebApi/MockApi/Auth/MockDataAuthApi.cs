/*
 * Fixed authentication data: company settings, a permission set, an employee that carries those
 * permissions, and a login result that carries that employee.
 */
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi.Auth
{
  internal static class MockDataAuthApi
  {
    internal static readonly CompanySettingsModel CompanySettingsModel = new CompanySettingsModel
    {
      AutoBreakMinutes = 30,
      CompanyId = 1,
      Name = "UI Test Company Inc",
      AutoBreakThresholdMinutes = 1,
      TimeRounding = 1,
    };

    /// <summary>
    /// Every permission flag is granted except RequirePhotoCapture, and the kiosk role is stored as
    /// the byte value of KioskRole.ClockIn.
    /// </summary>
    internal static readonly EmployeePermissionModel EmployeePermissionModel = new EmployeePermissionModel
    {
      ApproveTime = true,
      EditOwnTime = true,
      EditOwnTimeNotes = true,
      EditSchedules = true,
      EditTimeSheets = true,
      EmployeeId = 1,
      KioskEnabled = true,
      KioskRole = (byte) KioskRole.ClockIn,
      MobileCrewManage = true,
      MobileJobAdd = true,
      MobileTaskAdd = true,
      RequirePhotoCapture = false,
      UsesTimeOff = true,
      ViewSchedules = true,
      ViewTimeSheets = true,
      ViewWhosWorking = true,
    };

    /// <summary>
    /// Must stay below EmployeePermissionModel, because static initializers run in text order; if
    /// it were moved above, Permissions would be null. Unlike the other fields, it is not readonly.
    /// </summary>
    internal static EmployeeModel EmployeeModel = new EmployeeModel
    {
      Color = "#000000",
      CompanyId = 1,
      CompanyName = "UI Test Company Inc",
      Email = "test@test.example",
      EmployeeId = 1,
      FirstName = "Test1",
      LastName ="Dude1",
      Permissions = EmployeePermissionModel,
      Password = "qwerty123456",
      KioskPin = "1111",
    };

    /// <summary>
    /// Must follow EmployeeModel for the same reason. It sets both an authenticated employee and an
    /// ErrorMessage.
    /// </summary>
    internal static readonly AuthenticationResult AuthenticationResult = new AuthenticationResult
    {
      AuthenticatedEmployee = EmployeeModel,
      ErrorMessage = "Authentication Error message",
    };
  }
}
