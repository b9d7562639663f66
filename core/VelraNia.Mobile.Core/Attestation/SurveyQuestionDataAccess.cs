/*
 * Stores survey questions through the shared SQLite base class and keeps each one's attached
 * Question in step through a second data access. Reads load survey-question rows first, then
 * attach Questions looked up by QuestionId, either with an Id filter or from a full Question read,
 * depending on the in-clause limit. Writes compare the input against the stored rows and insert or
 * update only what is new or changed, then reconcile the attached Questions the same way. Deletes
 * remove the referenced Questions before the survey-question rows. Returned counts cover
 * survey-question rows only.
 */
using System;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.DataPersistence;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Data;

namespace VelraNia.Mobile.Core.Attestation
{
    public class SurveyQuestionDataAccess : SharedSQLiteDataAccess<SurveyQuestion>
    {
        private readonly IDataAccess<Question> _questionDataAccess;

        public SurveyQuestionDataAccess(IVelraNiaDatabase db,
            IDataAccess<Question> questionDataAccess) : base(db)
        {
            _questionDataAccess = questionDataAccess;
        }

        public override IEnumerable<SurveyQuestion> Get()
        {
            var baseList = base.Get();
            // Passing true makes the lookup read every Question instead of filtering by the ids in
            // use, since every survey question is being loaded anyway.
            return GetAllChildData(baseList, true);
        }

        public override IEnumerable<SurveyQuestion> Get(Expression<Func<SurveyQuestion, bool>> predicate)
        {
            var baseList = base.Get(predicate);
            return GetAllChildData(baseList);
        }

        public override SurveyQuestion Find(Expression<Func<SurveyQuestion, bool>> predicate)
        {
            var baseData = base.Find(predicate);
            return GetChildData(baseData);
        }

        /// <summary>
        /// Insert and Update share one save path that checks stored Ids. Inserting an existing Id
        /// therefore updates it if changed, and updating an unknown Id inserts it.
        /// </summary>
        public override int Insert(SurveyQuestion surveyQuestion)
        {
            if (surveyQuestion is null)
                return 0;
            var surveyQuestionList = new List<SurveyQuestion> {surveyQuestion};
            return SaveAllChildData(surveyQuestionList);
        }

        public override int InsertAll(IEnumerable<SurveyQuestion> surveyQuestionList)
        {
            return surveyQuestionList.IsNullOrEmpty() ? 0 : SaveAllChildData(surveyQuestionList.ToList());
        }

        public override int Update(SurveyQuestion surveyQuestion)
        {
            if (surveyQuestion is null)
                return 0;
            var surveyQuestionList = new List<SurveyQuestion> {surveyQuestion};
            return SaveAllChildData(surveyQuestionList);
        }

        public override int UpdateAll(IEnumerable<SurveyQuestion> surveyQuestionList)
        {
            return surveyQuestionList.IsNullOrEmpty() ? 0 : SaveAllChildData(surveyQuestionList.ToList());
        }

        public override int Delete(SurveyQuestion surveyQuestion)
        {
            if (surveyQuestion is null)
                return 0;
            var surveyQuestionList = new List<SurveyQuestion> {surveyQuestion};
            return DeleteAllChildData(surveyQuestionList);
        }

        public override int DeleteAll(IEnumerable<SurveyQuestion> surveyQuestionList)
        {
            return surveyQuestionList.IsNullOrEmpty() ? 0 : DeleteAllChildData(surveyQuestionList.ToList());
        }

        /// <summary>
        /// Attaches the Question whose Id equals QuestionId. A null survey question is returned
        /// unchanged.
        /// </summary>
        private SurveyQuestion GetChildData(SurveyQuestion surveyQuestion)
        {
            if (!(surveyQuestion is null))
            {
                surveyQuestion.Question = _questionDataAccess.Find(@_ => @_.Id == surveyQuestion.QuestionId);
            }

            return surveyQuestion;
        }

        /// <summary>
        /// This is an iterator, so the Question lookups run only when the result is enumerated and
        /// again on each enumeration. Each yielded object is modified in place.
        /// </summary>
        private IEnumerable<SurveyQuestion> GetAllChildData(IEnumerable<SurveyQuestion> surveyQuestionList,
            bool getAll = false)
        {
            // Null rows are dropped and the list is materialised, so it can be read twice, once
            // for the ids and once in the loop.
            surveyQuestionList = surveyQuestionList.Where(a => !(a is null)).ToList();

            if (surveyQuestionList.IsNullOrEmpty())
                yield break;

            var questionDictionary = new Dictionary<int, Question>();

            if (getAll)
            {
                questionDictionary =
                    _questionDataAccess.Get()
                        .ToNullSafeDictionary(a => a.Id);
            }
            else
            {
                var questionIdHashSet = surveyQuestionList.Select(a => a.QuestionId).ToHashSet();

                if (!questionIdHashSet.IsNullOrEmpty())
                {
                    // The comparison is strict. With 3 distinct ids and a limit of 100, the query
                    // filters by those ids. With 100 or more ids, every Question is read and
                    // filtered in memory instead.
                    questionDictionary = questionIdHashSet.Count < _questionDataAccess.InClauseLimit()
                        ? _questionDataAccess.Get(@_ => questionIdHashSet.Contains(@_.Id)).ToNullSafeDictionary(a => a.Id)
                        : _questionDataAccess.Get().Where(a => questionIdHashSet.Contains(a.Id)).ToNullSafeDictionary(a => a.Id);
                }
            }

            foreach (var surveyQuestion in surveyQuestionList)
            {
                // A QuestionId with no stored Question sets Question to null, overwriting any
                // Question the object already held.
                surveyQuestion.Question = questionDictionary.TryGetValue(surveyQuestion.QuestionId, out var question)
                    ? question
                    : null;

                yield return surveyQuestion;
            }
        }

        private int SaveAllChildData(IEnumerable<SurveyQuestion> surveyQuestionList)
        {
            var rowsAffected = 0;
            var questionDictionary = new Dictionary<int, Question>();
            if (!surveyQuestionList.IsNullOrEmpty())
            {
                // Stored rows are read in one pass, so each input row is classified by Id without
                // a query per item.
                var existingSurveyQuestionDictionary =
                    GetBase().ToNullSafeDictionary(a => a.Id);

                var insertList = new List<SurveyQuestion>();
                var updateList = new List<SurveyQuestion>();

                foreach (var surveyQuestion in surveyQuestionList)
                {
                    var surveyQuestionId = surveyQuestion.Id;

                    if (!existingSurveyQuestionDictionary.TryGetValue(surveyQuestionId, out var existingSurveyQuestion))
                    {
                        insertList.Add(surveyQuestion);
                    }
                    else if (existingSurveyQuestion.AreDifferent(surveyQuestion))
                    {
                        updateList.Add(surveyQuestion);
                    }
                }

                if (!insertList.IsNullOrEmpty())
                {
                    rowsAffected += base.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    rowsAffected += base.UpdateAll(updateList);
                }

                // Only non-null Questions are collected, keyed by the survey question's
                // QuestionId. If several survey questions share a QuestionId, the Question seen
                // last is kept.
                foreach (var surveyQuestion in surveyQuestionList)
                {
                    if (surveyQuestion.Question != null)
                        questionDictionary[surveyQuestion.QuestionId] = surveyQuestion.Question;
                }
            }

            if (!questionDictionary.IsNullOrEmpty())
            {
                var currentSurveyQuestionDictionary = questionDictionary;

                // Stored Questions are matched by their own Id against the QuestionId keys, so a
                // Question is reconciled correctly only when its Id agrees with the QuestionId it
                // was filed under.
                var existingSurveyQuestionDictionary =
                    _questionDataAccess.GetBase().ToNullSafeDictionary(a => a.Id);

                var insertList = new List<Question>();
                var updateList = new List<Question>();
                var deleteList = new List<Question>();
                foreach (var surveyXrefQuestion in currentSurveyQuestionDictionary)
                {
                    var surveyQuestionId = surveyXrefQuestion.Key;
                    var updatedSurveyQuestion = surveyXrefQuestion.Value;

                    if (!existingSurveyQuestionDictionary.TryGetValue(surveyQuestionId, out var existingSurveyQuestion))
                    {
                        if (updatedSurveyQuestion != null)
                            insertList.Add(updatedSurveyQuestion);
                    }
                    else if (updatedSurveyQuestion is null)
                    {
                        deleteList.Add(existingSurveyQuestion);
                    }
                    else if (existingSurveyQuestion.AreDifferent(updatedSurveyQuestion))
                    {
                        updateList.Add(updatedSurveyQuestion);
                    }
                }

                // Deletes run before inserts and updates. The counts these Question calls return
                // are not added to rowsAffected.
                if (!deleteList.IsNullOrEmpty())
                {
                    _questionDataAccess.DeleteAll(deleteList);
                }

                if (!insertList.IsNullOrEmpty())
                {
                    _questionDataAccess.InsertAll(insertList);
                }

                if (!updateList.IsNullOrEmpty())
                {
                    _questionDataAccess.UpdateAll(updateList);
                }
            }

            return rowsAffected;
        }

        /// <summary>
        /// Removes the referenced Questions first, then the survey-question rows, re-reading both
        /// from storage by id. Ids with no stored row are ignored.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<SurveyQuestion> surveyQuestionList)
        {
            var rowsAffected = 0;
            if (!surveyQuestionList.IsNullOrEmpty())
            {
                var questionIdHashSet = surveyQuestionList.Select(a => a.QuestionId).ToHashSet();

                if (!questionIdHashSet.IsNullOrEmpty())
                {
                    // Every Question whose Id appears among the given QuestionIds is deleted,
                    // whether or not other stored survey questions still reference it.
                    var questionToDeleteList = questionIdHashSet.Count < _questionDataAccess.InClauseLimit()
                        ? _questionDataAccess.GetBase(@_ => questionIdHashSet.Contains(@_.Id)).ToNullSafeList()
                        : _questionDataAccess.GetBase().EmptyIfNull().Where(a => questionIdHashSet.Contains(a.Id))
                            .ToList();
                    if (!questionToDeleteList.IsNullOrEmpty())
                    {
                        _questionDataAccess.DeleteAll(questionToDeleteList);
                    }
                }

                var surveyQuestionIdHashSet = surveyQuestionList.Select(a => a.Id).ToHashSet();

                if (!surveyQuestionIdHashSet.IsNullOrEmpty())
                {
                    // The Question data access's in-clause limit also decides whether
                    // survey-question rows are filtered by the query or in memory.
                    var surveyQuestionToDeleteList = surveyQuestionIdHashSet.Count < _questionDataAccess.InClauseLimit()
                        ? GetBase(@_ => surveyQuestionIdHashSet.Contains(@_.Id)).ToNullSafeList()
                        : GetBase().EmptyIfNull().Where(a => surveyQuestionIdHashSet.Contains(a.Id)).ToList();
                    if (!surveyQuestionToDeleteList.IsNullOrEmpty())
                    {
                        rowsAffected += base.DeleteAll(surveyQuestionToDeleteList);
                    }
                }
            }

            return rowsAffected;
        }
    }
}
