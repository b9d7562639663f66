/*
 * Bindable state for one crew member's time clock: clock and break flags, a Status, the Elapsed
 * text shown to the user, and the accumulated break time. StartClock and StartBreak set the
 * status, compute a first Elapsed value and start a 60-second DeviceTimer. The timer callback
 * keeps updating Elapsed for as long as the status stays the same. StopBreak folds a finished
 * break into BreaksDuration, and StopClock resets everything to clocked out. The timer callbacks
 * and StopClock lock on the instance, so status checks and Elapsed updates don't interleave.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Helpers;
using VelraNia.Mobile.TimeTracking.States;
using System;

namespace VelraNia.Mobile
{
    public class CrewMemberModel : EmployeeAppModel
    {
        /// <summary>
        /// ServiceInjector fills this in the constructor; StartClock and StartBreak call Start on
        /// it.
        /// </summary>
        [Inject]
        public DeviceTimer DeviceTimer { get; set; }

        private string _jobAndTask;

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged. Status,
        /// State, BreakStartTime and IsOnBreak behave the same way, while the setters backed by m_
        /// fields notify only on a change.
        /// </summary>
        public string JobAndTask
        {
            get
            {
                return _jobAndTask;
            }
            set
            {
                _jobAndTask = value;
                OnPropertyChanged("JobAndTask");
            }
        }

        public const string StatusPropertyName = "Status";
        /// <summary>
        /// Starts as ClockedOut. UIModelMappings derives it from the flags, and the clock methods
        /// set it directly.
        /// </summary>
        private CrewMemberStatus _status = CrewMemberStatus.ClockedOut;

        public CrewMemberStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged(StatusPropertyName);
            }
        }

        public const string StatePropertyName = "State";
        private EmployeeState _state;

        public EmployeeState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                OnPropertyChanged(StatePropertyName);
            }
        }

        /// <summary>
        /// Display text in the form "Xh MMm", for example "2h 05m"; "0h 00m" is the cleared value.
        /// </summary>
        string m_Elapsed = "0h 00m";
        bool m_IsSelected;

        bool m_IsClockedIn;

        public const string IsClockedInPropertyName = "IsClockedIn";

        DateTime m_StartTime;

        public const string StartTimePropertyName = "StartTime";

        public bool IsSelected
        {
            get
            {
                return m_IsSelected;
            }

            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsClockedIn
        {
            get
            {
                return m_IsClockedIn;
            }

            set
            {
                if (m_IsClockedIn != value)
                {
                    m_IsClockedIn = value;
                    OnPropertyChanged(IsClockedInPropertyName);
                }
            }
        }

        public DateTime StartTime
        {
            get
            {
                return m_StartTime;
            }

            set
            {
                if (m_StartTime != value)
                {
                    m_StartTime = value;
                    OnPropertyChanged(StartTimePropertyName);
                }
            }
        }

        public const string BreakStartTimePropertyName = "BreakStartTime";

        private DateTime _breakStartTime;
        public DateTime BreakStartTime
        {
            get
            {
                return _breakStartTime;
            }
            set
            {
                _breakStartTime = value;
                OnPropertyChanged(BreakStartTimePropertyName);
            }
        }

        /// <summary>
        /// Total rounded break time already taken: StopBreak adds to it and StartClock subtracts
        /// it. Setting it raises no notification.
        /// </summary>
        public TimeSpan BreaksDuration { get; set; } = TimeSpan.Zero;

        public const string ElapsedPropertyName = "Elapsed";
        
        public string Elapsed
        {
            get
            {
                return m_Elapsed;
            }

            set
            {
                if (m_Elapsed != value)
                {
                    m_Elapsed = value;
                    OnPropertyChanged(ElapsedPropertyName);
                }
            }
        }

        private bool _isOnBreak;

        public const string IsOnBreakPropertyName = "IsOnBreak";

        public bool IsOnBreak
        {
            get
            {
                return _isOnBreak;
            }
            set
            {
                _isOnBreak = value;
                OnPropertyChanged(IsOnBreakPropertyName);
            }
        }

        /// <summary>
        /// Populates properties marked [Inject], such as DeviceTimer, before any clock method can
        /// run.
        /// </summary>
        public CrewMemberModel()
        {
            ServiceInjector.InjectProperties(this);
        }

        public void StartClock()
        {
            // Work time is UtcNow minus StartTime, rounded by ClockEvent.GetRoundedMinutes, less
            // BreaksDuration. StartTime therefore has to be a UTC value.
            var elapsed = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - StartTime.Ticks);
            elapsed = TimeSpan.FromMinutes(ClockEvent.GetRoundedMinutes(elapsed.TotalMinutes));
            elapsed -= BreaksDuration;
            Elapsed = $"{elapsed.Hours}h {elapsed.Minutes:D2}m";

            IsClockedIn = true;
            Status = CrewMemberStatus.ClockedIn;

            // Each tick recomputes from the raw difference, without the rounding above. For
            // example, StartTime 08:00, now 10:30 and 15 minutes of breaks gives "2h 15m". Once
            // Status is no longer ClockedIn, the callback clears Elapsed and returns false.
            DeviceTimer.Start(TimeSpan.FromSeconds(60), () =>
            {
                lock (this)
                {
                    if (Status == CrewMemberStatus.ClockedIn)
                    {
                        var elapsed2 = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - StartTime.Ticks);
                        elapsed2 -= BreaksDuration;
                        Elapsed = $"{elapsed2.Hours}h {elapsed2.Minutes:D2}m";
                        return true;
                    }

                    Elapsed = "0h 00m";
                    return false;
                }
            });
        }

        /// <summary>
        /// Does nothing unless the member is clocked in. While on break, Elapsed shows the break's
        /// own length since BreakStartTime rather than work time, so BreakStartTime must be set
        /// before this call.
        /// </summary>
        public void StartBreak()
        {
            if (IsClockedIn)
            {
                Status = CrewMemberStatus.OnBreak;
                IsOnBreak = true;

                var elapsed = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - BreakStartTime.Ticks);

                elapsed = TimeSpan.FromMinutes(ClockEvent.GetRoundedMinutes(elapsed.TotalMinutes));

                Elapsed = $"{elapsed.Hours}h {elapsed.Minutes:D2}m";

                DeviceTimer.Start(TimeSpan.FromSeconds(60), () =>
                {
                    lock (this)
                    {
                        if (Status == CrewMemberStatus.OnBreak)
                        {
                            var elapsedTime = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - BreakStartTime.Ticks);

                            Elapsed = $"{elapsedTime.Hours}h {elapsedTime.Minutes:D2}m";

                            return true;
                        }

                        return false;
                    }
                });
            }
        }

        /// <summary>
        /// Adds the rounded break length to BreaksDuration only if a break was running, so a
        /// repeated call adds nothing. It does not change Status; a later StartClock sets ClockedIn
        /// again and subtracts the updated total.
        /// </summary>
        public void StopBreak()
        {
            var wasOnBreak = IsOnBreak;

            IsOnBreak = false;

            if (wasOnBreak)
            {
                var difference = new TimeSpan(DateTime.UtcNow.Ticks - BreakStartTime.Ticks);

                var minutes = ClockEvent.GetRoundedMinutes(difference.TotalMinutes);

                BreaksDuration = BreaksDuration.Add(TimeSpan.FromMinutes(minutes));
            }
        }

        /// <summary>
        /// Clears the flags and Elapsed under the same lock as the timer callbacks, so a tick sees
        /// either the old state or the cleared one. BreaksDuration is kept unless
        /// resetBreakDuration is true, and a kept value carries into the next StartClock.
        /// </summary>
        public void StopClock(bool resetBreakDuration = false)
        {
            lock (this)
            {
                Status = CrewMemberStatus.ClockedOut;

                IsClockedIn = false;

                IsOnBreak = false;

                Elapsed = "0h 00m";

                if (resetBreakDuration)
                {
                    BreaksDuration = TimeSpan.Zero;
                }
            }
        }
    }
}
