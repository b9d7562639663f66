/*
 * Holds five task records and offers them three ways: as the whole list, as a single first task,
 * or inside a sync package stamped with the current time.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.TaskCode
{
    class MockDataForTaskApi
    {
        /// <summary>
        /// This is a public, non-readonly static array, so any code can replace it or its entries
        /// and change what every getter returns afterwards. TaskIds run from 1 to 5 in order. Tasks
        /// 4 and 5 both use the code "ts", so a lookup by that code finds two matches.
        /// </summary>
        public static TaskModel[] _tasks =
          {   new TaskModel
                {
                    Code = "ts1",
                    TaskId = 1 ,
                    Name = "Task 1" ,
                    RestrictionTypeEmployee = (byte)0
                },
                new TaskModel
                {
                    Code = "ts2",
                    TaskId = 2 ,
                    Name = "Task 2" ,
                    RestrictionTypeEmployee = (byte)1
                },
                new TaskModel
                {
                    Code = "ts3",
                    TaskId = 3 ,
                    Name = "Task 3" ,
                    RestrictionTypeEmployee = (byte)2
                },
                new TaskModel
                {
                    Code = "ts",
                    TaskId = 4 ,
                    Name = "Task 4" ,
                    RestrictionTypeEmployee = (byte)0
                },
                new TaskModel
                {
                    Code = "ts",
                    TaskId = 5 ,
                    Name = "Task 5" ,
                    RestrictionTypeEmployee = (byte)0
                }
            };

        /// <summary>
        /// Returns index 0, the entry with TaskId 1, and throws if the array has no entries.
        /// </summary>
        internal static TaskModel GetTask()
        {
            return _tasks[0];
        }

        internal static IEnumerable<TaskModel> GetTasks()
        {
            return _tasks;
        }

        /// <summary>
        /// SyncDate is read fresh on each call, while Updates always carries the whole array, which
        /// AsEnumerable passes through unchanged.
        /// </summary>
        internal static SyncPackage<TaskModel> GetSyncPackageForTasks()
        {
            return new SyncPackage<TaskModel>
            {
                SyncDate = DateTime.Now,
                Updates = _tasks.AsEnumerable()
            };
        }
    }
}
