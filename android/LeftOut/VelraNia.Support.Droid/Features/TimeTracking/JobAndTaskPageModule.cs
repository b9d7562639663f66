/*
 * Binds each job and task screen's view interface to the Android fragment that implements it, so
 * anything resolving one of these interfaces from Autofac gets that fragment. Every registration
 * is ExternallyOwned, so the container never disposes these fragments and their lifetime stays
 * with Android.
 */
using Autofac;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Support.Droid.Features.JobSearch;
using VelraNia.Support.Droid.Features.JobDetails;
using VelraNia.Support.Droid.Features.JobPicker;
using VelraNia.Support.Droid.Features.TaskPicker;
using VelraNia.Support.Droid.Features.TimeTracking.JobAdd;
using VelraNia.Support.Droid.Features.TimeTracking.TaskAdd;


namespace VelraNia.Support.Droid.Features.TimeTracking
{
    public class JobAndTaskPageModule 
        : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<JobSearchIndexFragment>().As<IJobSearchIndexView>().ExternallyOwned();
            builder.RegisterType<JobDetailsIndexFragment>().As<IJobDetailsIndexView>().ExternallyOwned();
            builder.RegisterType<JobPickerFragment>().As<IJobPickerView>().ExternallyOwned();
            builder.RegisterType<TaskPickerFragment>().As<ITaskPickerView>().ExternallyOwned();
            // The add view is one generic interface, and each closed form resolves to its own
            // fragment: JobModel to JobAddFragment and TaskModel to TaskAddFragment.
            builder.RegisterType<JobAddFragment>().As<IJobTaskAddView<JobModel>>().ExternallyOwned();
            builder.RegisterType<TaskAddFragment>().As<IJobTaskAddView<TaskModel>>().ExternallyOwned();
        }
    }
}
