/*
 * Holds a company's time-keeping settings, keyed by company id. Rounding, automatic break and
 * signup values are stored as small numeric codes, and the constants give their "none" values. Job
 * stages travel along with the settings but are neither stored nor compared.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Domain.Jobs;

namespace VelraNia.Mobile.Domain
{
  public class CompanySettings: IDataAccessCompare<CompanySettings>
  {
    public const byte TimeRoundingNone = 0;
    public const byte TimeRoundingNearestFive = 1;
    public const byte TimeRoundingNearestFifteen = 2;
    public const short BreakThresholdNone = 0;
    public const byte AutoBreakMinutesNone = 0;

    [PrimaryKey]
    public int CompanyId { get; set; }

    public string Name { get; set; }

    public byte TimeRounding { get; set; }

    public byte AutoBreakMinutes { get; set; }

    public short AutoBreakThreshold { get; set; }

    public byte SignupStep { get; set; }

    public bool JobStagesEnabled { get; set; }

    [Ignore]
    public List<JobStage> JobStages { get; set; } = new List<JobStage>();

    /// <summary>
    /// CompanyId and JobStages are not compared, so a change confined to the job stage list reports
    /// no difference.
    /// </summary>
    public bool AreDifferent(CompanySettings data)
    {
      return
        this.Name != data.Name ||
        this.TimeRounding != data.TimeRounding ||
        this.AutoBreakMinutes != data.AutoBreakMinutes ||
        this.AutoBreakThreshold != data.AutoBreakThreshold ||
        this.SignupStep != data.SignupStep ||
        this.JobStagesEnabled != data.JobStagesEnabled;
    }
  }
}
