/*
 * Persists surveys in a shared SQLite store and also loads and saves each survey's linked jobs,
 * groups and questions, which live in their own tables keyed by SurveyId. Reads call the base
 * class for survey rows and then attach children. Before filtering a child table, they compare the
 * size of the id set with InClauseLimit and either filter inside the query or load the whole table
 * and filter in memory. Insert and Update both go through SaveAllChildData. It upserts the survey
 * rows and then compares each link table and the question table with the survey's in-memory
 * collections. Deletes remove the child rows first and the survey rows last.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.DataPersistence;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace VelraNia.Mobile.Core.Attestation
{
    /// <summary>
    /// Calls to base.* touch only the survey table; every child row is read or written through the
    /// injected data-access objects held below.
    /// </summary>
    public class SurveyDataAccess : SharedSQLiteDataAccess<Survey>
    {
        /// <summary>
        /// The group and job stores are only read here. The two link stores and the question store
        /// are read, inserted into and deleted from, and questions are also updated.
        /// </summary>
        private readonly IDataAccess<Group> _groupDataAccess;
        private readonly IDataAccess<Job> _jobDataAccess;
        private readonly IDataAccess<SurveyGroupLink> _surveyGroupLinkDataAccess;
        private readonly IDataAccess<SurveyJobLink> _surveyJobLinkDataAccess;
        private readonly IDataAccess<SurveyQuestion> _surveyQuestionDataAccess;

        public SurveyDataAccess(
            IVelraNiaDatabase db,
            IDataAccess<Group> groupDataAccess,
            IDataAccess<Job> jobDataAccess,
            IDataAccess<SurveyGroupLink> surveyGroupLinkDataAccess,
            IDataAccess<SurveyJobLink> surveyJobLinkDataAccess,
            IDataAccess<SurveyQuestion> surveyQuestionDataAccess) : base(db)
        {
            _groupDataAccess = groupDataAccess;
            _jobDataAccess = jobDataAccess;
            _surveyGroupLinkDataAccess = surveyGroupLinkDataAccess;
            _surveyJobLinkDataAccess = surveyJobLinkDataAccess;
            _surveyQuestionDataAccess = surveyQuestionDataAccess;
        }

        /// <summary>
        /// The unfiltered read passes getAll, so the link and question tables are loaded whole
        /// instead of by survey id. GetAllChildData is an iterator, so this query and the child
        /// loading run only when the result is enumerated, and they run again on each enumeration.
        /// </summary>
        public override IEnumerable<Survey> Get()
        {
            var surveyList = base.Get();

            return GetAllChildData(surveyList, true);
        }

        /// <summary>
        /// For a filtered read, the link and question rows are limited to the ids of the surveys
        /// the predicate returned.
        /// </summary>
        public override IEnumerable<Survey> Get(Expression<System.Func<Survey, bool>> predicate)
        {
            var surveyList = base.Get(predicate);

            return GetAllChildData(surveyList);
        }

        /// <summary>
        /// Returns null when no survey matches, because GetChildData passes a null survey straight
        /// through.
        /// </summary>
        public override Survey Find(Expression<System.Func<Survey, bool>> predicate)
        {
            var survey = base.Find(predicate);

            return GetChildData(survey);
        }

        /// <summary>
        /// Shares one path with Update. SaveAllChildData decides between insert and update by
        /// checking Id against the stored rows, so inserting a survey whose Id already exists
        /// updates it. The return value counts only survey rows written. An existing survey with no
        /// changes returns 0, but its children are still synchronised.
        /// </summary>
        public override int Insert(Survey survey)
        {
            if (survey == null)
            {
                return 0;
            }

            var surveyList = new List<Survey> { survey };

            return SaveAllChildData(surveyList);
        }

        /// <summary>
        /// Materialising the input with ToList matters because SaveAllChildData enumerates the list
        /// twice. A lazy source would otherwise be evaluated twice.
        /// </summary>
        public override int InsertAll(IEnumerable<Survey> surveyList)
        {
            if (surveyList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(surveyList.ToList());
        }

        /// <summary>
        /// A survey whose Id is not yet stored is inserted rather than updated.
        /// </summary>
        public override int Update(Survey survey)
        {
            if (survey == null)
            {
                return 0;
            }

            var surveyList = new List<Survey> { survey };

            return SaveAllChildData(surveyList);
        }

        public override int UpdateAll(IEnumerable<Survey> surveyList)
        {
            if (surveyList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(surveyList.ToList());
        }

        /// <summary>
        /// Returns only the count of survey rows removed. Link and question deletions are not added
        /// to it.
        /// </summary>
        public override int Delete(Survey survey)
        {
            if (survey == null)
            {
                return 0;
            }

            var surveyList = new List<Survey> { survey };

            return DeleteAllChildData(surveyList);
        }

        /// <summary>
        /// A null or empty input returns 0 without querying any table.
        /// </summary>
        public override int DeleteAll(IEnumerable<Survey> surveyList)
        {
            if (surveyList.IsNullOrEmpty())
            {
                return 0;
            }

            return DeleteAllChildData(surveyList.ToList());
        }

        /// <summary>
        /// Loads the children of one survey. Jobs and Groups are assigned only when link rows
        /// exist; otherwise they keep whatever values the survey already had. Questions are always
        /// assigned here, with no null-Question filter and no sort by Order, unlike
        /// GetAllChildData.
        /// </summary>
        private Survey GetChildData(Survey survey)
        {
            if (survey != null)
            {
                var jobIdHashSet = _surveyJobLinkDataAccess.GetBase(_ => _.SurveyId == survey.Id)
                    .EmptyIfNull().Select(a => a.JobId).ToHashSet();

                if (!jobIdHashSet.IsNullOrEmpty())
                {
                    // If the id set is smaller than the store's InClauseLimit, the filter goes
                    // into the query. Otherwise the whole job table is read and filtered in
                    // memory. For example, with a limit of 500, three ids are queried with
                    // Contains, while 600 ids trigger a full read.
                    survey.Jobs = jobIdHashSet.Count < _jobDataAccess.InClauseLimit()
                        ? _jobDataAccess.Get(_ => jobIdHashSet.Contains(_.JobId)).ToNullSafeList()
                        : _jobDataAccess.Get().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId)).ToList();
                }

                var groupIdHashSet = _surveyGroupLinkDataAccess.GetBase(_ => _.SurveyId == survey.Id)
                    .EmptyIfNull().Select(a => a.GroupId).ToHashSet();

                if (!groupIdHashSet.IsNullOrEmpty())
                {
                    survey.Groups = groupIdHashSet.Count < _groupDataAccess.InClauseLimit()
                        ? _groupDataAccess.Get(_ => groupIdHashSet.Contains(_.GroupId)).ToNullSafeList()
                        : _groupDataAccess.Get().EmptyIfNull().Where(a => groupIdHashSet.Contains(a.GroupId)).ToList();
                }

                // Questions are matched only by SurveyId; the link tables are not consulted for
                // them.
                survey.Questions = _surveyQuestionDataAccess.Get(_ => _.SurveyId == survey.Id).ToNullSafeList();
            }

            return survey;
        }

        /// <summary>
        /// Loads children for many surveys in bulk. It builds three maps keyed by survey id,
        /// fetches every referenced job and group once across all surveys, and then fills each
        /// survey from those maps. A survey with no entry in a map gets an empty list, never null.
        /// </summary>
        private IEnumerable<Survey> GetAllChildData(IEnumerable<Survey> surveyList, bool getAll = false)
        {
            // Null surveys are dropped. ToList fixes the sequence, so that collecting ids and the
            // final loop do not run the base query again.
            surveyList = surveyList.Where(a => a != null).ToList();

            if (!surveyList.IsNullOrEmpty())
            {
                var surveyJobLinkDictionary = new Dictionary<int, HashSet<int>>();
                var surveyGroupLinkDictionary = new Dictionary<int, HashSet<int>>();
                var surveyQuestionDictionary = new Dictionary<int, List<SurveyQuestion>>();

                // In this mode the maps may hold rows for surveys outside surveyList. That is
                // harmless, because each survey only looks up its own Id.
                if (getAll)
                {
                    surveyJobLinkDictionary = _surveyJobLinkDataAccess.GetBase()
                        .ToSafeDictionaryOfHashSet(a => a.SurveyId, a => a.JobId);

                    surveyGroupLinkDictionary = _surveyGroupLinkDataAccess.GetBase()
                        .ToSafeDictionaryOfHashSet(a => a.SurveyId, a => a.GroupId);

                    // Question rows whose Question is null are left out of every survey.
                    surveyQuestionDictionary = _surveyQuestionDataAccess.Get().EmptyIfNull()
                        .Where(a => a.Question != null)
                        .ToSafeDictionaryOfLists(a => a.SurveyId);
                }
                else
                {
                    var surveyIdHashSet = surveyList.Select(a => a.Id).ToHashSet();

                    if (!surveyIdHashSet.IsNullOrEmpty())
                    {
                        // A single check against the job-link store's limit decides how all three
                        // child tables are filtered. For example, if the limit is 1000 and there
                        // are 2 survey ids, all three use Contains inside the query.
                        var useWhereClause = surveyIdHashSet.Count < _surveyJobLinkDataAccess.InClauseLimit();

                        surveyJobLinkDictionary = useWhereClause
                            ? _surveyJobLinkDataAccess.GetBase(_ => surveyIdHashSet.Contains(_.SurveyId))
                                .ToSafeDictionaryOfHashSet(a => a.SurveyId, a => a.JobId)
                            : _surveyJobLinkDataAccess.GetBase()
                                .EmptyIfNull().Where(a => surveyIdHashSet.Contains(a.SurveyId))
                                .ToSafeDictionaryOfHashSet(a => a.SurveyId, a => a.JobId);

                        surveyGroupLinkDictionary = useWhereClause
                            ? _surveyGroupLinkDataAccess.GetBase(_ => surveyIdHashSet.Contains(_.SurveyId))
                                .ToSafeDictionaryOfHashSet(a => a.SurveyId, a => a.GroupId)
                            : _surveyGroupLinkDataAccess.GetBase()
                                .EmptyIfNull().Where(a => surveyIdHashSet.Contains(a.SurveyId))
                                .ToSafeDictionaryOfHashSet(a => a.SurveyId, a => a.GroupId);

                        surveyQuestionDictionary = useWhereClause
                            ? _surveyQuestionDataAccess.Get(_ => surveyIdHashSet.Contains(_.SurveyId)).EmptyIfNull()
                                .Where(a => a.Question != null)
                                .ToSafeDictionaryOfLists(a => a.SurveyId)
                            : _surveyQuestionDataAccess.Get().EmptyIfNull()
                                .Where(a => a.Question != null && surveyIdHashSet.Contains(a.SurveyId))
                                .ToSafeDictionaryOfLists(a => a.SurveyId);
                    }
                }

                // Merges the job ids across surveys so each job is fetched once. For example,
                // survey 1 → {4,7} and survey 2 → {7} gives {4,7}.
                var jobIdHashSet = surveyJobLinkDictionary.SelectMany(a => a.Value).ToHashSet();
                var jobDictionary = new Dictionary<int, Job>();

                if (!jobIdHashSet.IsNullOrEmpty())
                {
                    jobDictionary = jobIdHashSet.Count < _jobDataAccess.InClauseLimit()
                        ? _jobDataAccess.Get(_ => jobIdHashSet.Contains(_.JobId)).ToNullSafeDictionary(a => a.JobId)
                        : _jobDataAccess.Get().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId))
                            .ToNullSafeDictionary(a => a.JobId);
                }

                // The merged group ids are resolved the same way, keyed by GroupId.
                var surveyGroupLinkHashSet = surveyGroupLinkDictionary.SelectMany(a => a.Value).ToHashSet();
                var groupDictionary = new Dictionary<int, Group>();

                if (!surveyGroupLinkHashSet.IsNullOrEmpty())
                {
                    groupDictionary = surveyGroupLinkHashSet.Count < _groupDataAccess.InClauseLimit()
                        ? _groupDataAccess.GetBase(_ => surveyGroupLinkHashSet.Contains(_.GroupId))
                            .ToNullSafeDictionary(a => a.GroupId)
                        : _groupDataAccess.GetBase().EmptyIfNull().Where(a => surveyGroupLinkHashSet.Contains(a.GroupId))
                            .ToNullSafeDictionary(a => a.GroupId);
                }

                // Runs lazily, one survey per MoveNext, but all the child maps above are built
                // before the first survey is yielded.
                foreach (var survey in surveyList)
                {
                    // Keeps the resolved jobs whose key is in this survey's link set. A linked
                    // JobId with no job row is dropped without error. The order follows the job
                    // map, not the link table.
                    survey.Jobs = surveyJobLinkDictionary.TryGetValue(survey.Id, out var jobsList)
                        ? jobDictionary.Where(a => jobsList.Contains(a.Key)).Select(a => a.Value)
                            .ToNullSafeList()
                        : new List<Job>();

                    survey.Groups = surveyGroupLinkDictionary.TryGetValue(survey.Id, out var groupsList)
                        ? groupDictionary.Where(a => groupsList.Contains(a.Key)).Select(a => a.Value)
                            .ToNullSafeList()
                        : new List<Group>();

                    // Questions are returned sorted by ascending Order.
                    survey.Questions = surveyQuestionDictionary.TryGetValue(survey.Id, out var questionList)
                        ? questionList.OrderBy(a => a.Order).ToNullSafeList()
                        : new List<SurveyQuestion>();

                    yield return survey;
                }
            }
        }

        /// <summary>
        /// Works in four stages: upsert the survey rows, then synchronise group links, job links
        /// and questions against the stored rows. A survey's null or empty collection is treated as
        /// the desired state, so it deletes every stored child of that kind for the survey.
        /// </summary>
        private int SaveAllChildData(IEnumerable<Survey> surveyList)
        {
            var result = 0;

            var surveyJobLinkDictionary = new Dictionary<int, List<int>>();
            var surveyGroupLinkDictionary = new Dictionary<int, List<int>>();
            var surveyQuestionDictionary = new Dictionary<int, List<SurveyQuestion>>();

            if (!surveyList.IsNullOrEmpty())
            {
                // Loads the whole survey table to classify the input. For example, with stored ids
                // {1,2} and incoming {2,3}, survey 3 is inserted and survey 2 is updated only if
                // AreDifferent reports a change.
                var masterSurveyDictionary = GetBase().ToNullSafeDictionary(a => a.Id);
                var surveyListNew = new List<Survey>();
                var surveyListNeedingUpdate = new List<Survey>();

                foreach (var survey in surveyList)
                {
                    var id = survey.Id;

                    if (!masterSurveyDictionary.TryGetValue(id, out var outSurvey))
                    {
                        surveyListNew.Add(survey);

                        continue;
                    }

                    if (outSurvey.AreDifferent(survey))
                    {
                        surveyListNeedingUpdate.Add(survey);
                    }
                }

                if (!surveyListNew.IsNullOrEmpty())
                {
                    // The survey rows are written before any child row, and their counts are the
                    // method's only result.
                    result += base.InsertAll(surveyListNew);
                }

                if (!surveyListNeedingUpdate.IsNullOrEmpty())
                {
                    result += base.UpdateAll(surveyListNeedingUpdate);
                }
                
                // The second pass builds the desired child state for each survey id.
                // Dictionary.Add throws if two incoming surveys share an Id.
                foreach (var survey in surveyList)
                {
                    var id = survey.Id;

                    // Null jobs are skipped. An empty list here is kept on purpose, because it
                    // later removes all of the survey's stored job links.
                    surveyJobLinkDictionary.Add(id,
                        !survey.Jobs.IsNullOrEmpty() ? survey.Jobs.Where(a => a != null).Select(a => a.JobId).ToNullSafeList() : new List<int>());

                    surveyGroupLinkDictionary.Add(id,
                        !survey.Groups.IsNullOrEmpty() ? survey.Groups.Where(a => a != null).Select(a => a.GroupId).ToNullSafeList() : new List<int>());

                    if (survey.Questions.IsNullOrEmpty())
                    {
                        surveyQuestionDictionary.Add(id, new List<SurveyQuestion>());

                        continue;
                    }

                    // Stamps the parent id onto each question object the caller passed in, so that
                    // new questions are inserted under this survey.
                    foreach (var question in survey.Questions)
                    {
                        question.SurveyId = id;
                    }

                    surveyQuestionDictionary.Add(id, survey.Questions);
                }
            }

            // This map has one entry per incoming survey, so the block runs whenever the input was
            // non-empty.
            if (!surveyGroupLinkDictionary.IsNullOrEmpty())
            {
                // Reads every stored group link and groups them by SurveyId to compare them with
                // the desired sets.
                var masterSurveyGroupLinkDictionary = _surveyGroupLinkDataAccess.GetBase()
                    .ToSafeDictionaryOfLists(a => a.SurveyId);

                var surveyGroupLinkListNew = new List<SurveyGroupLink>();
                var surveyGroupLinkListToDelete = new List<SurveyGroupLink>();

                foreach (var surveyGroupLinkPair in surveyGroupLinkDictionary)
                {
                    var surveyId = surveyGroupLinkPair.Key;
                    var surveyGroupLinkList = surveyGroupLinkPair.Value;

                    // A survey with no stored links gets one new link for each desired GroupId.
                    // Repeated ids in survey.Groups therefore produce repeated links.
                    if (!masterSurveyGroupLinkDictionary.TryGetValue(surveyId,
                            out var masterSurveyGroupLinkList))
                    {
                        foreach (var groupId in surveyGroupLinkList)
                        {
                            surveyGroupLinkListNew.Add(new SurveyGroupLink
                            {
                                GroupId = groupId,
                                SurveyId = surveyId
                            });
                        }

                        continue;
                    }

                    var surveyGroupLinkHashSet = surveyGroupLinkList.ToHashSet();

                    // A stored link whose GroupId is not in the desired set is queued for
                    // deletion.
                    foreach (var masterSurveyGroupLink in masterSurveyGroupLinkList)
                    {
                        if (!surveyGroupLinkHashSet.Contains(masterSurveyGroupLink.GroupId))
                        {
                            surveyGroupLinkListToDelete.Add(masterSurveyGroupLink);
                        }
                    }

                    // ToDictionary throws if one survey has two stored links with the same
                    // GroupId.
                    var masterSurveyGroupLinkDictionaryOfSurvey =
                        masterSurveyGroupLinkList.ToDictionary(a => a.GroupId);

                    // Only desired GroupIds with no stored link are inserted, so unchanged links
                    // are left alone.
                    foreach (var groupId in surveyGroupLinkList)
                    {
                        if (!masterSurveyGroupLinkDictionaryOfSurvey.TryGetValue(groupId, out var surveyGroupLink))
                        {
                            surveyGroupLinkListNew.Add(new SurveyGroupLink
                            {
                                GroupId = groupId,
                                SurveyId = surveyId
                            });
                        }
                    }
                }

                // The insert and delete sets never share a GroupId for the same survey, so running
                // inserts before deletes does not change the outcome.
                if (!surveyGroupLinkListNew.IsNullOrEmpty())
                {
                    _surveyGroupLinkDataAccess.InsertAll(surveyGroupLinkListNew);
                }

                if (!surveyGroupLinkListToDelete.IsNullOrEmpty())
                {
                    _surveyGroupLinkDataAccess.DeleteAll(surveyGroupLinkListToDelete);
                }
            }

            // Job links are synchronised with the same compare, insert and delete steps as group
            // links, keyed by JobId.
            if (!surveyJobLinkDictionary.IsNullOrEmpty())
            {
                var masterSurveyJobLinkDictionary = _surveyJobLinkDataAccess.GetBase()
                    .ToSafeDictionaryOfLists(a => a.SurveyId);

                var surveyJobLinkListNew = new List<SurveyJobLink>();
                var surveyJobLinkListToDelete = new List<SurveyJobLink>();

                foreach (var surveyJobLinkPair in surveyJobLinkDictionary)
                {
                    var surveyId = surveyJobLinkPair.Key;
                    var surveyJobLinkList = surveyJobLinkPair.Value;

                    if (!masterSurveyJobLinkDictionary.TryGetValue(surveyId,
                            out var masterSurveyJobLinkList))
                    {
                        foreach (var jobId in surveyJobLinkList)
                        {
                            surveyJobLinkListNew.Add(new SurveyJobLink
                            {
                                JobId = jobId,
                                SurveyId = surveyId
                            });
                        }

                        continue;
                    }

                    var surveyJobLinkHashSet = surveyJobLinkList.ToHashSet();

                    foreach (var masterSurveyJobLink in masterSurveyJobLinkList)
                    {
                        if (!surveyJobLinkHashSet.Contains(masterSurveyJobLink.JobId))
                        {
                            surveyJobLinkListToDelete.Add(masterSurveyJobLink);
                        }
                    }

                    // ToDictionary throws if one survey has two stored links with the same JobId.
                    var masterSurveyJobLinkDictionaryOfSurvey =
                        masterSurveyJobLinkList.ToDictionary(a => a.JobId);

                    foreach (var jobId in surveyJobLinkList)
                    {
                        if (!masterSurveyJobLinkDictionaryOfSurvey.TryGetValue(jobId, out var surveyJobLink))
                        {
                            surveyJobLinkListNew.Add(new SurveyJobLink
                            {
                                JobId = jobId,
                                SurveyId = surveyId
                            });
                        }
                    }
                }

                if (!surveyJobLinkListNew.IsNullOrEmpty())
                {
                    _surveyJobLinkDataAccess.InsertAll(surveyJobLinkListNew);
                }

                if (!surveyJobLinkListToDelete.IsNullOrEmpty())
                {
                    _surveyJobLinkDataAccess.DeleteAll(surveyJobLinkListToDelete);
                }
            }
            
            // Questions are matched within each survey by QuestionId. Missing ones are inserted,
            // changed ones are updated, and stored ones that are no longer listed are deleted.
            if (!surveyQuestionDictionary.IsNullOrEmpty())
            {
                var masterSurveyQuestionDictionary = _surveyQuestionDataAccess.GetBase()
                    .ToSafeDictionaryOfLists(a => a.SurveyId);

                var surveyQuestionListNew = new List<SurveyQuestion>();
                var surveyQuestionListNeedingUpdate = new List<SurveyQuestion>();
                var surveyQuestionListToDelete = new List<SurveyQuestion>();

                foreach (var surveyQuestionPair in surveyQuestionDictionary)
                {
                    var surveyId = surveyQuestionPair.Key;
                    var surveyQuestionList = surveyQuestionPair.Value;

                    // A survey with no stored questions has all of its incoming question objects
                    // inserted as they are.
                    if (!masterSurveyQuestionDictionary.TryGetValue(surveyId, out var masterSurveyQuestionList))
                    {
                        foreach (var surveyQuestion in surveyQuestionList)
                        {
                            surveyQuestionListNew.Add(surveyQuestion);
                        }

                        continue;
                    }

                    var questionIdHashSet = surveyQuestionList.Select(a => a.QuestionId).ToHashSet();

                    foreach (var masterSurveyQuestion in masterSurveyQuestionList)
                    {
                        if (!questionIdHashSet.Contains(masterSurveyQuestion.QuestionId))
                        {
                            surveyQuestionListToDelete.Add(masterSurveyQuestion);
                        }
                    }

                    // ToDictionary throws if one survey has two stored questions with the same
                    // QuestionId.
                    var masterSurveyQuestionDictionaryOfSurvey = masterSurveyQuestionList.ToDictionary(a => a.QuestionId);

                    foreach (var surveyQuestion in surveyQuestionList)
                    {
                        if (!masterSurveyQuestionDictionaryOfSurvey.TryGetValue(surveyQuestion.QuestionId,
                                out var masterSurveyQuestion))
                        {
                            surveyQuestionListNew.Add(surveyQuestion);
                        }
                        else if (masterSurveyQuestion.AreDifferent(surveyQuestion))
                        {
                            surveyQuestionListNeedingUpdate.Add(surveyQuestion);
                        }
                    }
                }

                if (!surveyQuestionListNew.IsNullOrEmpty())
                {
                    _surveyQuestionDataAccess.InsertAll(surveyQuestionListNew);
                }

                if (!surveyQuestionListNeedingUpdate.IsNullOrEmpty())
                {
                    _surveyQuestionDataAccess.UpdateAll(surveyQuestionListNeedingUpdate);
                }

                if (!surveyQuestionListToDelete.IsNullOrEmpty())
                {
                    _surveyQuestionDataAccess.DeleteAll(surveyQuestionListToDelete);
                }
            }
            
            // The child inserts, updates and deletes above are not included in this count.
            return result;
        }

        /// <summary>
        /// Removes group links, job links and questions for the given survey ids, and then the
        /// survey rows, so no child row keyed by these ids is left once the surveys are gone.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<Survey> surveyList)
        {
            var result = 0;

            if (!surveyList.IsNullOrEmpty())
            {
                var surveyIdHashSet = surveyList.Select(a => a.Id).ToHashSet();

                if (!surveyIdHashSet.IsNullOrEmpty())
                {
                    // One check against the group-link store's limit selects the filtering
                    // strategy for all four tables.
                    var useWhereClause = surveyIdHashSet.Count < _surveyGroupLinkDataAccess.InClauseLimit();

                    var surveyGroupLinkList = useWhereClause
                        ? _surveyGroupLinkDataAccess.GetBase(_ => surveyIdHashSet.Contains(_.SurveyId))
                        : _surveyGroupLinkDataAccess.GetBase().EmptyIfNull()
                            .Where(a => surveyIdHashSet.Contains(a.SurveyId)).ToList();

                    if (!surveyGroupLinkList.IsNullOrEmpty())
                    {
                        _surveyGroupLinkDataAccess.DeleteAll(surveyGroupLinkList);
                    }

                    var surveyJobLinkList = useWhereClause
                        ? _surveyJobLinkDataAccess.GetBase(_ => surveyIdHashSet.Contains(_.SurveyId))
                        : _surveyJobLinkDataAccess.GetBase().EmptyIfNull()
                            .Where(a => surveyIdHashSet.Contains(a.SurveyId)).ToList();

                    if (!surveyJobLinkList.IsNullOrEmpty())
                    {
                        _surveyJobLinkDataAccess.DeleteAll(surveyJobLinkList);
                    }

                    var surveyQuestionList = useWhereClause
                        ? _surveyQuestionDataAccess.GetBase(_ => surveyIdHashSet.Contains(_.SurveyId))
                        : _surveyQuestionDataAccess.GetBase().EmptyIfNull()
                            .Where(a => surveyIdHashSet.Contains(a.SurveyId)).ToList();

                    if (!surveyQuestionList.IsNullOrEmpty())
                    {
                        _surveyQuestionDataAccess.DeleteAll(surveyQuestionList);
                    }

                    // Re-reads the stored surveys by id and deletes those records, so input ids
                    // with no stored row add nothing. For example, input ids {1,9} with only 1
                    // stored gives a result of 1.
                    var deleteList = useWhereClause
                        ? GetBase(_ => surveyIdHashSet.Contains(_.Id)).ToNullSafeList()
                        : GetBase().EmptyIfNull().Where(a => surveyIdHashSet.Contains(a.Id)).ToList();

                    if (!deleteList.IsNullOrEmpty())
                    {
                        result += base.DeleteAll(deleteList);
                    }
                }
            }

            return result;
        }
    }
}
