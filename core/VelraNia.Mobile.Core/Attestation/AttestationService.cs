/*
 * Selects the attestation questions to show an employee at a clock event, and keeps the local
 * survey tables in step with the server and with each other. GetQuestions gathers survey ids from
 * three sources: surveys assigned to everyone, the employee's groups and the job on the clock
 * event. It adds surveys from jobs earlier in the employee's clock-event chain, filters the
 * surveys by their DisplayOnSwitch flag, and merges their questions by question id.
 * SynchronizeSurveys and SynchronizeQuestions write server sync packages through the mappers and
 * data access objects. CleanSurveyData runs a chained cleanup that drops unmatched or repeated
 * links, then surveys, survey questions, questions, choices and responses, reporting each batch of
 * ids before deleting it.
 */
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.Attestation;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Attestation;
using VelraNia.Mobile.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Core.Attestation
{
    /// <summary>
    /// Holds no state beyond the injected data access objects, mappers and reporting service, so
    /// each call reads the tables afresh.
    /// </summary>
    public class AttestationService : IAttestationService
    {
        private readonly IDataAccess<SurveyGroupLink> _surveyGroupLinkDataAccess;
        private readonly IDataAccess<SurveyJobLink> _surveyJobLinkDataAccess;
        private readonly IDataAccess<Survey> _surveyDataAccess;
        private readonly IDataAccess<Question> _questionDataAccess;
        private readonly IDataAccess<EmployeeGroup> _employeeGroupDataAccess;
        private readonly IDataAccess<ClockEvent> _clockEventDataAccess;
        private readonly IDataAccess<SurveyQuestion> _surveyQuestionDataAccess;
        private readonly IDataAccess<Choice> _choiceDataAccess;
        private readonly IDataAccess<Response> _responseDataAccess;
        private readonly IDataAccess<Group> _groupDataAccess;
        private readonly IDataAccess<Job> _jobDataAccess;

        /// <summary>
        /// The mappers turn sync package models into entities before they are written; only survey
        /// and question sync use them.
        /// </summary>
        private readonly IDomainMapper<Question, QuestionModel> _questionDomainMapper;
        private readonly IDomainMapper<Survey, SurveyModel> _surveyDomainMapper;
        /// <summary>
        /// Receives both the exceptions caught by CleanSurveyData and, through the same
        /// HandledException method, a record of the ids each cleanup step deletes.
        /// </summary>
        private readonly IReportingService _reportingService;

        public AttestationService(
            IDataAccess<SurveyGroupLink> surveyGroupLinkDataAccess,
            IDataAccess<SurveyJobLink> surveyJobLinkDataAccess,
            IDataAccess<Survey> surveyDataAccess,
            IDataAccess<Question> questionDataAccess,
            IDataAccess<EmployeeGroup> employeeGroupDataAccess,
            IDataAccess<ClockEvent> clockEventDataAccess,
            IDataAccess<SurveyQuestion> surveyQuestionDataAccess,
            IDataAccess<Choice> choiceDataAccess,
            IDataAccess<Response> responseDataAccess,
            IDataAccess<Group> groupDataAccess,
            IDataAccess<Job> jobDataAccess,
            IDomainMapper<Survey, SurveyModel> surveyDomainMapper,
            IDomainMapper<Question, QuestionModel> questionDomainMapper,
            IReportingService reportingService)
        {
            _surveyGroupLinkDataAccess = surveyGroupLinkDataAccess;
            _surveyJobLinkDataAccess = surveyJobLinkDataAccess;
            _surveyDataAccess = surveyDataAccess;
            _questionDataAccess = questionDataAccess;
            _employeeGroupDataAccess = employeeGroupDataAccess;
            _clockEventDataAccess = clockEventDataAccess;
            _surveyQuestionDataAccess = surveyQuestionDataAccess;
            _choiceDataAccess = choiceDataAccess;
            _responseDataAccess = responseDataAccess;
            _groupDataAccess = groupDataAccess;
            _jobDataAccess = jobDataAccess;
            _surveyDomainMapper = surveyDomainMapper;
            _questionDomainMapper = questionDomainMapper;
            _reportingService = reportingService;
        }

        public IReadOnlyCollection<SurveyQuestion> GetQuestions(ClockEvent clockEvent, bool switching)
        {
            // Surveys that reach the employee now; the hash set drops ids that arrive by more than
            // one route, e.g. a survey assigned to everyone and also linked to the job.
            var surveyIdHashSet = GetSurveyIdsForAssignedToEveryone()
                .Concat(GetSurveyIdsFromGroups(clockEvent.EmployeeId))
                .Concat(GetSurveyIdsFromJob(clockEvent))
                .ToHashSet();
            // Empty whenever switching is true, so the result for a job switch never draws on
            // earlier jobs.
            var priorSurveyIdHashSet = GetSurveyIdsFromPriorJobs(clockEvent, switching).ToHashSet();

            var surveyList = GetSurveyFromSurveyIdHashSet(surveyIdHashSet, priorSurveyIdHashSet, switching);

            // ToArray runs the lazy grouping once, so the IsResponseRequired merge is applied
            // before callers see the items.
            return GetSurveyQuestionListFromSurveyList(surveyList).ToArray();
        }

        /// <summary>
        /// Applies inserts, then updates, then deletes. Returns true when any of the three lists
        /// held items, and false for a null package or one whose HasChanges is false.
        /// </summary>
        public bool SynchronizeSurveys(SyncPackage<SurveyModel> syncPackage)
        {
            var isModified = false;
            if (syncPackage == null || !syncPackage.HasChanges)
            {
                return isModified;
            }

            if (!syncPackage.Inserts.IsNullOrEmpty())
            {
                // Select keeps the item count, so a non-empty Inserts list always reaches
                // InsertAll; the same holds for updates and deletes below.
                var surveyList = syncPackage.Inserts.Select(a => _surveyDomainMapper.MapToEntity(a)).ToList();
                if (!surveyList.IsNullOrEmpty())
                {
                    _surveyDataAccess.InsertAll(surveyList);
                }
                isModified = true;
            }

            if (!syncPackage.Updates.IsNullOrEmpty())
            {
                var surveyList = syncPackage.Updates.Select(a => _surveyDomainMapper.MapToEntity(a)).ToList();
                if (!surveyList.IsNullOrEmpty())
                {
                    _surveyDataAccess.UpdateAll(surveyList);
                }
                isModified = true;
            }

            if (!syncPackage.Deletes.IsNullOrEmpty())
            {
                var surveyList = syncPackage.Deletes.Select(a => _surveyDomainMapper.MapToEntity(a)).ToList();
                if (!surveyList.IsNullOrEmpty())
                {
                    _surveyDataAccess.DeleteAll(surveyList);
                }
                isModified = true;
            }

            return isModified;
        }

        /// <summary>
        /// Same steps as SynchronizeSurveys, applied to questions through the question mapper and
        /// question data access.
        /// </summary>
        public bool SynchronizeQuestions(SyncPackage<QuestionModel> syncPackage)
        {
            var isModified = false;
            if (syncPackage == null || !syncPackage.HasChanges)
            {
                return isModified;
            }

            if (!syncPackage.Inserts.IsNullOrEmpty())
            {
                var questionList = syncPackage.Inserts.Select(a => _questionDomainMapper.MapToEntity(a)).ToList();
                if (!questionList.IsNullOrEmpty())
                {
                    _questionDataAccess.InsertAll(questionList);
                }
                isModified = true;
            }

            if (!syncPackage.Updates.IsNullOrEmpty())
            {
                var questionList = syncPackage.Updates.Select(a => _questionDomainMapper.MapToEntity(a)).ToList();
                if (!questionList.IsNullOrEmpty())
                {
                    _questionDataAccess.UpdateAll(questionList);
                }
                isModified = true;
            }

            if (!syncPackage.Deletes.IsNullOrEmpty())
            {
                var questionList = syncPackage.Deletes.Select(a => _questionDomainMapper.MapToEntity(a)).ToList();
                if (!questionList.IsNullOrEmpty())
                {
                    _questionDataAccess.DeleteAll(questionList);
                }
                isModified = true;
            }

            return isModified;
        }

        /// <summary>
        /// Runs the whole cleanup chain. Any exception from any step is reported and turned into a
        /// false result; this method does not undo deletions made by earlier steps before the
        /// failure.
        /// </summary>
        public bool CleanSurveyData()
        {
            try
            {
                CleanSurveyQuestion();
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only surveys flagged AssignedToEveryone that carry at least one question count here; the
        /// group and job lookups do not apply this question filter.
        /// </summary>
        private IEnumerable<int> GetSurveyIdsForAssignedToEveryone()
        {
            var surveyList = _surveyDataAccess.Get(@_ => @_.AssignedToEveryone).EmptyIfNull()
                .Where(a => !a.Questions.IsNullOrEmpty());
            return surveyList.Select(a => a.Id).ToHashSet();
        }

        private IEnumerable<int> GetSurveyIdsFromGroups(int employeeId)
        {
            var surveyIdHashSet = new HashSet<int>();

            // Ids of the groups the employee belongs to, with repeats removed.
            var groupIdHashSet = _employeeGroupDataAccess.Get(@_ => @_.EmployeeId == employeeId)
                .EmptyIfNull()
                .Select(a => a.GroupId)
                .ToHashSet();

            if (!groupIdHashSet.IsNullOrEmpty())
            {
                // Below the data layer's in-clause limit the group filter goes into the query;
                // otherwise every link is loaded and filtered in memory. With a limit of 100, for
                // example, 3 groups are queried directly while 150 groups read the whole link
                // table.
                surveyIdHashSet = groupIdHashSet.Count < _surveyGroupLinkDataAccess.InClauseLimit()
                    ? _surveyGroupLinkDataAccess.Get(@_ => groupIdHashSet.Contains(@_.GroupId)).EmptyIfNull().Select(a => a.SurveyId).ToHashSet()
                    : _surveyGroupLinkDataAccess.Get().EmptyIfNull().Where(a => groupIdHashSet.Contains(a.GroupId)).Select(a => a.SurveyId).ToHashSet();
            }

            return surveyIdHashSet;
        }

        private IEnumerable<int> GetSurveyIdsFromJob(ClockEvent clockEvent)
        {
            // Only the job on this clock event; earlier jobs are handled by
            // GetSurveyIdsFromPriorJobs.
            var surveyListFromJob = _surveyJobLinkDataAccess.Get(@_ => @_.JobId == clockEvent.JobId).EmptyIfNull();
            return surveyListFromJob.Select(a => a.SurveyId).ToHashSet();
        }

        /// <summary>
        /// When not switching, walks the employee's clock events backward through
        /// LocalPreviousClockEventId and collects each job on the way. Example: event C points to B
        /// (job 4), B points to A (job 9), and A has no previous id, giving jobs {4, 9}.
        /// </summary>
        private IEnumerable<int> GetSurveyIdsFromPriorJobs(ClockEvent clockEvent, bool switchingJob)
        {
            IEnumerable<int> priorSurveyIdHashSet = new HashSet<int>();
            if (!switchingJob)
            {
                var jobIdHashSet = new HashSet<int>();
                if (clockEvent.LocalPreviousClockEventId.HasValue)
                {
                    // All of the employee's events are loaded once and keyed by LocalId, so each
                    // step of the walk is a dictionary lookup; ToDictionary throws if two of them
                    // share a LocalId.
                    var clockEventDictionary = _clockEventDataAccess.GetBase(@_ => @_.EmployeeId == clockEvent.EmployeeId)
                        .EmptyIfNull()
                        .ToDictionary(a => a.LocalId, a => new { a.JobId, a.LocalPreviousClockEventId });

                    var localClockEventId = clockEvent.LocalPreviousClockEventId;
                    while (localClockEventId.HasValue)
                    {
                        // The walk ends at an event with no previous id or at a previous id that
                        // is not among the employee's events.
                        if (clockEventDictionary.TryGetValue(localClockEventId.Value, out var clockEventObject))
                        {
                            jobIdHashSet.Add(clockEventObject.JobId);
                            localClockEventId = clockEventObject.LocalPreviousClockEventId;
                        }
                        else
                        {
                            localClockEventId = null;
                        }
                    }
                }

                // Same limit rule as the group lookup. An empty job set, as when the event has no
                // previous event, still reaches this lookup.
                priorSurveyIdHashSet = jobIdHashSet.Count < _surveyJobLinkDataAccess.InClauseLimit()
                    ? _surveyJobLinkDataAccess.Get(@_ => jobIdHashSet.Contains(@_.JobId)).EmptyIfNull().Select(a => a.SurveyId).ToHashSet()
                    : _surveyJobLinkDataAccess.Get().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId)).Select(a => a.SurveyId).ToHashSet();
            }

            return priorSurveyIdHashSet;
        }

        /// <summary>
        /// Chooses which candidate surveys to load from the current and prior id sets. Whenever a
        /// set reaches the in-clause limit, all surveys are read and filtered in memory instead of
        /// in the query.
        /// </summary>
        private IEnumerable<Survey> GetSurveyFromSurveyIdHashSet(HashSet<int> surveyIdHashSet, HashSet<int> priorSurveyIdHashSet, bool switchingJob = false)
        {
            if (surveyIdHashSet.IsNullOrEmpty() && priorSurveyIdHashSet.IsNullOrEmpty())
            {
                return new List<Survey>();
            }

            // On a job switch only current surveys marked DisplayOnSwitch are returned, and this
            // list is not ordered by id.
            if (switchingJob)
            {
                if (surveyIdHashSet.IsNullOrEmpty())
                {
                    return new List<Survey>();
                }

                return surveyIdHashSet.Count >= _surveyDataAccess.InClauseLimit()
                    ? _surveyDataAccess.Get().EmptyIfNull().Where(a => a.DisplayOnSwitch && surveyIdHashSet.Contains(a.Id)).ToList()
                    : _surveyDataAccess.Get(@_ => @_.DisplayOnSwitch && surveyIdHashSet.Contains(@_.Id)).EmptyIfNull().ToList();
            }

            // With no prior surveys, every current survey is returned, ordered by id.
            if (priorSurveyIdHashSet.IsNullOrEmpty())
            {
                return surveyIdHashSet.Count >= _surveyDataAccess.InClauseLimit()
                    ? _surveyDataAccess.Get().EmptyIfNull().Where(a => surveyIdHashSet.Contains(a.Id)).OrderBy(a => a.Id).ToList()
                    : _surveyDataAccess.Get(@_ => surveyIdHashSet.Contains(@_.Id)).EmptyIfNull().OrderBy(a => a.Id).ToList();
            }
            else if (surveyIdHashSet.IsNullOrEmpty())
            {
                // With no current surveys, only prior surveys not marked DisplayOnSwitch are
                // returned.
                return priorSurveyIdHashSet.Count >= _surveyDataAccess.InClauseLimit()
                    ? _surveyDataAccess.Get().EmptyIfNull().Where(a => priorSurveyIdHashSet.Contains(a.Id) && !a.DisplayOnSwitch).OrderBy(a => a.Id).ToList()
                    : _surveyDataAccess.Get(@_ => priorSurveyIdHashSet.Contains(@_.Id) && @_.DisplayOnSwitch == false).EmptyIfNull().OrderBy(a => a.Id).ToList();
            }
            else
            {
                // Since && binds tighter than ||, a survey is kept if it is current, or if it is
                // prior and not DisplayOnSwitch. Example: current {3}, prior {5, 6}, with 5 marked
                // DisplayOnSwitch, returns surveys 3 and 6. A survey in both sets is kept whatever
                // its flag.
                return surveyIdHashSet.Count >= _surveyDataAccess.InClauseLimit() || priorSurveyIdHashSet.Count >= _surveyDataAccess.InClauseLimit()
                    ? _surveyDataAccess.Get().EmptyIfNull().Where(a =>
                        surveyIdHashSet.Contains(a.Id) ||
                        priorSurveyIdHashSet.Contains(a.Id) && !a.DisplayOnSwitch).OrderBy(a => a.Id).ToList()
                    : _surveyDataAccess.Get(@_ =>
                        surveyIdHashSet.Contains(@_.Id) ||
                        priorSurveyIdHashSet.Contains(@_.Id) && @_.DisplayOnSwitch == false).EmptyIfNull().OrderBy(a => a.Id).ToList();
            }
        }

        /// <summary>
        /// Flattens the questions of all surveys and keeps one SurveyQuestion per QuestionId: the
        /// first one seen in survey order.
        /// </summary>
        private IEnumerable<SurveyQuestion> GetSurveyQuestionListFromSurveyList(IEnumerable<Survey> surveyList)
        {
            var surveyQuestionList = surveyList.EmptyIfNull().Where(a => !a.Questions.IsNullOrEmpty())
                .SelectMany(a => a.Questions).GroupBy(a => a.QuestionId)
                .Select(a =>
                {
                    var surveyQuestion = a.First();
                    // The kept entry is changed in place and becomes required if any survey
                    // requires it. Example: question 7, optional in survey 1 and required in
                    // survey 2, yields one entry from survey 1 marked required.
                    surveyQuestion.IsResponseRequired = a.Any(sq => sq.IsResponseRequired);
                    return surveyQuestion;
                });

            return surveyQuestionList;
        }

        /// <summary>
        /// Deletes group links whose group is missing or has a DeletedDate, and every repeat of a
        /// survey-group pair after the first. Returns the ids of surveys left with at least one
        /// kept link.
        /// </summary>
        private HashSet<int> CleanSurveyGroupLink()
        {
            var surveyGroupLinkList = _surveyGroupLinkDataAccess.GetBase().ToList();

            var referencedGroupIdHashSet = surveyGroupLinkList.Select(a => a.GroupId).ToHashSet();
            // Only groups named by some link are read.
            var groupIdHashSet = _groupDataAccess.GetBase(@_ => referencedGroupIdHashSet.Contains(@_.GroupId))
                .Where(a => !a.DeletedDate.HasValue).Select(a => a.GroupId).ToHashSet();

            var surveyIdHashSetDictionary = new Dictionary<int, HashSet<int>>();
            var deleteList = new List<SurveyGroupLink>();
            foreach (var surveyGroupLink in surveyGroupLinkList)
            {
                var groupId = surveyGroupLink.GroupId;
                var surveyId = surveyGroupLink.SurveyId;
                if (groupIdHashSet.Contains(groupId))
                {
                    // The dictionary maps each survey id to the group ids already kept for it, so
                    // a second identical pair is caught. Example: links (S1,G1), (S1,G1), (S1,G9)
                    // with G9 deleted keep only the first and return {S1}.
                    if (surveyIdHashSetDictionary.TryGetValue(surveyId, out var surveyIdHashSet))
                    {
                        if (surveyIdHashSet.Contains(groupId))
                        {
                            deleteList.Add(surveyGroupLink);
                        }
                        else
                        {
                            surveyIdHashSet.Add(groupId);
                        }
                    }
                    else
                    {
                        surveyIdHashSetDictionary.Add(surveyId, new HashSet<int> { groupId });
                    }
                }
                else
                {
                    deleteList.Add(surveyGroupLink);
                }
            }

            if (!deleteList.IsNullOrEmpty())
            {
                var surveyGroupLinkDeleteList = deleteList.Select(a => a.SurveyId.ToString());
                var groupLinkDeleteList = deleteList.Select(a => a.GroupId.ToString());
                // The deleted pairs are reported as two parallel comma-separated id lists in the
                // same order, before the rows are removed.
                _reportingService.HandledException("AttestationService.CleanSurveyGroupLink", new Dictionary<string, string>{{ "SurveyId", string.Join(",", surveyGroupLinkDeleteList)}, { "GroupId", string.Join(",", groupLinkDeleteList) } });
                _surveyGroupLinkDataAccess.DeleteAll(deleteList);
            }

            return surveyIdHashSetDictionary.Select(a => a.Key).ToHashSet();
        }

        /// <summary>
        /// Same pattern as CleanSurveyGroupLink, applied to job links. A job only needs to exist
        /// here, because no deletion date is checked.
        /// </summary>
        private HashSet<int> CleanSurveyJobLink()
        {
            var surveyJobLinkList = _surveyJobLinkDataAccess.GetBase().ToList();

            var referencedJobIdHashSet = surveyJobLinkList.Select(a => a.JobId).ToHashSet();
            var jobIdHashSet = _jobDataAccess.GetBase(@_ => referencedJobIdHashSet.Contains(@_.JobId)).Select(a => a.JobId).ToHashSet();

            var surveyIdHashSetDictionary = new Dictionary<int, HashSet<int>>();
            var deleteList = new List<SurveyJobLink>();
            foreach (var surveyJobLink in surveyJobLinkList)
            {
                var jobId = surveyJobLink.JobId;
                var surveyId = surveyJobLink.SurveyId;
                if (jobIdHashSet.Contains(jobId))
                {
                    if (surveyIdHashSetDictionary.TryGetValue(surveyId, out var surveyIdHashSet))
                    {
                        if (surveyIdHashSet.Contains(jobId))
                        {
                            deleteList.Add(surveyJobLink);
                        }
                        else
                        {
                            surveyIdHashSet.Add(jobId);
                        }
                    }
                    else
                    {
                        surveyIdHashSetDictionary.Add(surveyId, new HashSet<int> { jobId });
                    }
                }
                else
                {
                    deleteList.Add(surveyJobLink);
                }
            }

            if (!deleteList.IsNullOrEmpty())
            {
                var surveyJobLinkDeleteList = deleteList.Select(a => a.SurveyId.ToString());
                var jobLinkDeleteList = deleteList.Select(a => a.JobId.ToString());
                _reportingService.HandledException("AttestationService.CleanSurveyJobLink", new Dictionary<string, string>{{"SurveyId", string.Join(",", surveyJobLinkDeleteList)}, {"JobId", string.Join(", ", jobLinkDeleteList)} });
                _surveyJobLinkDataAccess.DeleteAll(deleteList);
            }

            return surveyIdHashSetDictionary.Select(a => a.Key).ToHashSet();
        }

        /// <summary>
        /// Keeps a survey if a kept group or job link names it or if it is AssignedToEveryone,
        /// deletes the rest, and returns the kept ids. The link cleanups run inside this method, so
        /// a survey whose only links were just removed is dropped too.
        /// </summary>
        private HashSet<int> CleanSurvey()
        {
            var surveyList = _surveyDataAccess.GetBase().ToList();

            var groupSurveyIdHashSet = CleanSurveyGroupLink();
            var jobSurveyIdHashSet = CleanSurveyJobLink();
            var everyoneSurveyIdHashSet = surveyList.Where(a => a.AssignedToEveryone).Select(a => a.Id).ToHashSet();

            var validSurveyIdHashSet = groupSurveyIdHashSet.Concat(jobSurveyIdHashSet).Concat(everyoneSurveyIdHashSet);

            var deleteList = new List<Survey>();
            var surveyIdHashSet = new HashSet<int>();
            foreach (var survey in surveyList)
            {
                var surveyId = survey.Id;
                if (!validSurveyIdHashSet.Contains(surveyId))
                {
                    deleteList.Add(survey);
                }
                else
                {
                    surveyIdHashSet.Add(surveyId);
                }
            }

            if (!deleteList.IsNullOrEmpty())
            {
                var surveyDeleteList = deleteList.Select(a => a.Id.ToString());
                _reportingService.HandledException("AttestationService.CleanSurvey", new Dictionary<string, string> { { "SurveyId", string.Join(",", surveyDeleteList) } });
                _surveyDataAccess.DeleteAll(deleteList);
            }

            return surveyIdHashSet;
        }

        /// <summary>
        /// Last step of the chain. It calls CleanSurvey, then removes survey-question rows for
        /// surveys that were not kept and repeated survey-question pairs. It then removes
        /// questions, choices and responses whose question id no longer appears in any kept
        /// survey-question row.
        /// </summary>
        private void CleanSurveyQuestion()
        {
            var surveyIdHashSet = CleanSurvey();

            var surveyQuestionList = _surveyQuestionDataAccess.GetBase().ToList();

            var deleteSurveyQuestionList = new List<SurveyQuestion>();

            var questionIdHashSetDictionary = new Dictionary<int, HashSet<int>>();
            foreach (var surveyQuestion in surveyQuestionList)
            {
                var surveyId = surveyQuestion.SurveyId;
                var questionId = surveyQuestion.QuestionId;
                if (surveyIdHashSet.Contains(surveyId))
                {
                    // Keyed by question id, each with the set of survey ids already kept for it,
                    // which is the reverse of the link cleanups.
                    if (questionIdHashSetDictionary.TryGetValue(questionId, out var questionSurveyIdHashSet))
                    {
                        if (questionSurveyIdHashSet.Contains(surveyId))
                        {
                            deleteSurveyQuestionList.Add(surveyQuestion);
                        }
                        else
                        {
                            questionSurveyIdHashSet.Add(surveyId);
                        }
                    }
                    else
                    {
                        questionIdHashSetDictionary.Add(questionId, new HashSet<int> { surveyId });
                    }
                }
                else
                {
                    deleteSurveyQuestionList.Add(surveyQuestion);
                }
            }

            if (!deleteSurveyQuestionList.IsNullOrEmpty())
            {
                var surveyIdDeleteList = deleteSurveyQuestionList.Select(a => a.SurveyId.ToString());
                var questionIdDeleteList = deleteSurveyQuestionList.Select(a => a.QuestionId.ToString());
                _reportingService.HandledException("AttestationService.CleanSurveyQuestion - SurveyQuestion", new Dictionary<string, string>{{"SurveyId", string.Join(",", surveyIdDeleteList)}, {"QuestionId", string.Join(", ", questionIdDeleteList)}});
                _surveyQuestionDataAccess.DeleteAll(deleteSurveyQuestionList);
            }

            // Ids of questions still used by at least one kept survey-question row; the three
            // deletions below are all measured against this set.
            var foundQuestionIdHashSet = questionIdHashSetDictionary.Select(a => a.Key).ToHashSet();

            // ToDictionary throws if two questions share an Id.
            var deleteQuestionList = _questionDataAccess.GetBase().ToDictionary(a => a.Id).Where(a => !foundQuestionIdHashSet.Contains(a.Key)).Select(a => a.Value).ToList();
            if (!deleteQuestionList.IsNullOrEmpty())
            {
                var questionIdDeleteList = deleteQuestionList.Select(a => a.Id.ToString());
                _reportingService.HandledException("AttestationService.CleanSurveyQuestion - Question", new Dictionary<string, string> { { "QuestionId", string.Join(",", questionIdDeleteList) } });
                _questionDataAccess.DeleteAll(deleteQuestionList);
            }

            // Choices and responses are matched only by QuestionId, so any whose question is no
            // longer referenced are deleted, even if the question row itself was already absent.
            var foundChoiceList = _choiceDataAccess.GetBase().ToList();
            var deleteChoiceList = foundChoiceList.Where(a => !foundQuestionIdHashSet.Contains(a.QuestionId)).ToList();
            if (!deleteChoiceList.IsNullOrEmpty())
            {
                var questionIdDeleteList = deleteChoiceList.Select(a => a.QuestionId.ToString());
                _reportingService.HandledException("AttestationService.CleanSurveyQuestion - Choice", new Dictionary<string, string> { { "QuestionId", string.Join(",", questionIdDeleteList) } });
                _choiceDataAccess.DeleteAll(deleteChoiceList);
            }

            var foundResponseList = _responseDataAccess.GetBase().ToList();
            var deleteResponseList = foundResponseList.Where(a => !foundQuestionIdHashSet.Contains(a.QuestionId)).ToList();
            if (!deleteResponseList.IsNullOrEmpty())
            {
                var questionIdDeleteList = deleteResponseList.Select(a => a.QuestionId.ToString());
                _reportingService.HandledException("AttestationService.CleanSurveyQuestion - Response", new Dictionary<string, string> { { "QuestionId", string.Join(",", questionIdDeleteList) } });
                _responseDataAccess.DeleteAll(deleteResponseList);
            }
        }
    }
}
