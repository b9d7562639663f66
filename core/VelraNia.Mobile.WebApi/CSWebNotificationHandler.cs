/*
 * Delegate type for callbacks that receive a single notification message string.
 */
namespace VelraNia.Mobile.WebApi
{
  public delegate void CSWebNotification(string message);
}
