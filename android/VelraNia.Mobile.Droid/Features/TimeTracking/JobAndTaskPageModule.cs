/*
 * Registers the Android fragments behind the view interfaces used by the job, task and employee
 * picker pages. Each registration builds a new fragment whenever its interface is resolved.
 * ExternallyOwned stops Autofac from disposing the fragments, whose lifetime is left to Android.
 */
using Autofac;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.JobDetails;
using VelraNia.Mobile.Droid.Features.JobPicker;
using VelraNia.Mobile.Droid.Features.JobSearch;
using VelraNia.Mobile.Droid.Features.TaskPicker;
using VelraNia.Mobile.Droid.Features.TimeTracking.JobAdd;
using VelraNia.Mobile.Droid.Features.TimeTracking.TaskAdd;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
  public class JobAndTaskPageModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      builder.Register(ctx => new JobSearchIndexFragment()).As<IJobSearchIndexView>().ExternallyOwned();
      builder.Register(ctx => new JobDetailsIndexFragment()).As<IJobDetailsIndexView>().ExternallyOwned();
      builder.Register(ctx => new JobPickerFragment()).As<IJobPickerView>().ExternallyOwned();
      builder.Register(ctx => new TaskPickerFragment()).As<ITaskPickerView>().ExternallyOwned();
      builder.Register(ctx => new JobAddFragment()).As<IJobAddView>().ExternallyOwned();
      // Registered only for the TaskModel form of the generic interface, so resolving
      // IJobTaskAddView with another type argument is not served by this line.
      builder.Register(ctx => new TaskAddFragment()).As<IJobTaskAddView<TaskModel>>().ExternallyOwned();
      builder.Register(ctx => new EmployeePickerFragment()).As<IEmployeePickerView>().ExternallyOwned();
    }
  }
}
