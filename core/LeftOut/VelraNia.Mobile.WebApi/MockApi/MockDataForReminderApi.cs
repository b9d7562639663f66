/*
 * Builds a fixed set of reminder data: two behaviour triggers, a reminder wrapping each, and a
 * sync package that carries both reminders. The static fields are set up once, when the class is
 * first initialised, so their DateTime.UtcNow stamps stay at that moment for the rest of the run.
 * GetRemindersSyncPackage builds a new package on each call but reuses the same two reminder
 * instances.
 */
namespace VelraNia.Mobile.WebApi.MockApi
{
  using System;
  using System.Collections.Generic;

  using VelraNia.Mobile.Models;
  using VelraNia.Mobile.Models.RecommendedReminders;

  public static class MockDataForReminderApi
  {
    /// <summary>
    /// Delay is two hours in milliseconds: 2 × 3,600,000 = 7,200,000. DateCreated is one day before
    /// the class was first initialised.
    /// </summary>
    internal static readonly BehaviorTriggerModel BehaviorTriggerModel = new BehaviorTriggerModel()
                                                                         {
                                                                           DateCreated = DateTime.UtcNow.AddDays(-1),
                                                                           IsActive = true,
                                                                           Delay = (long)TimeSpan.FromHours(2).TotalMilliseconds,
                                                                           State = TriggerState.ExitZone
                                                                         };

    /// <summary>
    /// Holds the same values as the first trigger but is a separate object, so the two reminders do
    /// not share one trigger instance.
    /// </summary>
    internal static readonly BehaviorTriggerModel BehaviorTriggerModel2 = new BehaviorTriggerModel()
    {
      DateCreated = DateTime.UtcNow.AddDays(-1),
      IsActive = true,
      Delay = (long)TimeSpan.FromHours(2).TotalMilliseconds,
      State = TriggerState.ExitZone
    };

    /// <summary>
    /// Static field initialisers run in textual order, so BehaviorTriggerModel must stay declared
    /// above this field; otherwise it would still be null when read here.
    /// </summary>
    internal static readonly ReminderModel ReminderModel = new ReminderModel
                                                           {
                                                             DateCreated =
                                                               BehaviorTriggerModel.
                                                               DateCreated,
                                                             Message =
                                                               "This is UI test behaviour trigger reminder description",
                                                             Name = "Calender Trigger Sample",
                                                             Trigger = BehaviorTriggerModel
                                                           };

    /// <summary>
    /// Uses the same message and name as ReminderModel and reads DateCreated from the first
    /// trigger; only its Trigger points at BehaviorTriggerModel2.
    /// </summary>
    internal static readonly ReminderModel ReminderModel2 = new ReminderModel
    {
      DateCreated =
        BehaviorTriggerModel.
        DateCreated,
      Message =
        "This is UI test behaviour trigger reminder description",
      Name = "Calender Trigger Sample",
      Trigger = BehaviorTriggerModel2
    };

    /// <summary>
    /// SyncDate is taken at call time, but Updates refers to the same two static reminders, so
    /// changes made to them by one caller appear in every later package.
    /// </summary>
    internal static SyncPackage<ReminderModel> GetRemindersSyncPackage()
    {
      return new SyncPackage<ReminderModel>
             {
               SyncDate = DateTime.UtcNow, 
               Updates = new List<ReminderModel>()
                         {
                           ReminderModel, ReminderModel2
                         }
             };
    }
  }
}
