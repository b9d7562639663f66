/*
 * Reads and writes questions together with their choices, using the base SQLite access for
 * question rows and the injected choice access for choice rows. Reads load the questions first and
 * then attach a Choices list to each one. Insert and Update share one save routine that compares
 * incoming data with what is stored, writes only new or changed rows and deletes stored choices
 * that are no longer listed. Deletes remove the matching choices before the questions, and write
 * methods return counts of question rows only.
 */
namespace VelraNia.Mobile.Core.Attestation
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections;


	using VelraNia.Mobile.Data;
	using VelraNia.Mobile.Services.DataPersistence;
	using VelraNia.Mobile.Domain.Attestation;

	public class QuestionDataAccess : SharedSQLiteDataAccess<Question>
	{
		/// <summary>
		/// Supplies the choice rows and InClauseLimit, which decides whether an id filter goes into
		/// the query or is applied in memory.
		/// </summary>
		private readonly IDataAccess<Choice> _choiceDataAccess;

		public QuestionDataAccess(IVelraNiaDatabase db, IDataAccess<Choice> choiceDataAccess) : base(db)
		{
			_choiceDataAccess = choiceDataAccess;
		}

		public override IEnumerable<Question> Get()
		{
			var questionList = base.Get();
			// Passing true reads every choice once instead of filtering by question id, since
			// every question is returned.
			return GetAllChildData(questionList, true);
		}

		public override IEnumerable<Question> Get(System.Linq.Expressions.Expression<System.Func<Question, bool>> predicate)
		{
			var questionList = base.Get(predicate);
			return GetAllChildData(questionList);
		}

		public override Question Find(System.Linq.Expressions.Expression<System.Func<Question, bool>> predicate)
		{
			var question = base.Find(predicate);
			return GetChildData(question);
		}

		public override int Insert(Question question)
		{
			if (question == null)
			{
				return 0;
			}

			var questionList = new List<Question> { question };
			// Because Insert and Update share the save routine, inserting a question whose Id is
			// already stored updates it, and updating an unknown Id inserts it.
			return SaveAllChildData(questionList);
		}

		public override int InsertAll(IEnumerable<Question> questionList)
		{
			if (questionList.IsNullOrEmpty())
			{
				return 0;
			}

			return SaveAllChildData(questionList.ToList());
		}

		public override int Update(Question question)
		{
			if (question == null)
			{
				return 0;
			}

			var questionList = new List<Question> { question };
			return SaveAllChildData(questionList);
		}

		public override int UpdateAll(IEnumerable<Question> questionList)
		{
			if (questionList.IsNullOrEmpty())
			{
				return 0;
			}

			return SaveAllChildData(questionList.ToList());
		}

		public override int Delete(Question question)
		{
			if (question == null)
			{
				return 0;
			}

			var questionList = new List<Question> { question };
			return DeleteAllChildData(questionList);
		}

		public override int DeleteAll(IEnumerable<Question> questionList)
		{
			if (questionList.IsNullOrEmpty())
			{
				return 0;
			}

			return DeleteAllChildData(questionList.ToList());
		}

		private Question GetChildData(Question question)
		{
			if (question != null)
			{
				question.Choices = _choiceDataAccess.Get(_ => _.QuestionId == question.Id).ToNullSafeList();
			}
			
			return question;
		}

		/// <summary>
		/// The result is lazy: the null filtering, the choice read and the Choices assignment run
		/// only when the caller enumerates it, and again on each enumeration.
		/// </summary>
		private IEnumerable<Question> GetAllChildData(IEnumerable<Question> questionList, bool getAll = false)
		{
			questionList = questionList.Where(a => a != null).ToList();
			if (questionList.IsNullOrEmpty())
			{
				yield break;
			}

			var choiceDictionary = new Dictionary<int, List<Choice>>();
			if(getAll)
			{
				choiceDictionary = _choiceDataAccess.Get().ToSafeDictionaryOfLists(a => a.QuestionId);
			}
			else
			{
				var idHashSet = questionList.Select(a => a.Id).ToHashSet();
				if (!idHashSet.IsNullOrEmpty())
				{
					// For example, with a limit of 500, 3 question ids go into the Get predicate,
					// while 600 ids load all choices and filter them in memory.
					choiceDictionary = idHashSet.Count < _choiceDataAccess.InClauseLimit()
						? _choiceDataAccess.Get(_ => idHashSet.Contains(_.QuestionId)).ToSafeDictionaryOfLists(a => a.QuestionId)
						: _choiceDataAccess.Get().EmptyIfNull().Where(a => idHashSet.Contains(a.QuestionId)).ToSafeDictionaryOfLists(a => a.QuestionId);
				}
			}

			foreach (var question in questionList)
			{
				// A question with no stored choices gets a new empty list, so Choices is not null
				// after this read.
				question.Choices = !choiceDictionary.TryGetValue(question.Id, out List<Choice> choiceList) ? new List<Choice>() : choiceList;
				yield return question;
			}
		}

		private int SaveAllChildData(IEnumerable<Question> questionList)
		{
			var result = 0;
			var choiceDictionary = new Dictionary<int, List<Choice>>();
			if (!questionList.IsNullOrEmpty())
			{
				// Stored questions keyed by Id decide each case: an Id that is not stored is
				// inserted, a stored one is updated only when AreDifferent reports a change, and
				// an unchanged one is not written.
				var allQuestions = GetBase().ToNullSafeDictionary(a => a.Id);

				var questionInsertList = new List<Question>();
				var questionUpdateList = new List<Question>();
				foreach (var question in questionList)
				{
					var key = question.Id;
					if (!allQuestions.TryGetValue(key, out Question entity))
					{
						questionInsertList.Add(question);
					}
					else if (entity.AreDifferent(question))
					{
						questionUpdateList.Add(question);
					}
				}

				if (!questionInsertList.IsNullOrEmpty())
				{
					result += base.InsertAll(questionInsertList);
				}
				if (!questionUpdateList.IsNullOrEmpty())
				{
					result += base.UpdateAll(questionUpdateList);
				}
				foreach (var question in questionList)
				{
					var key = question.Id;
					// A null or empty Choices list is recorded as empty, which later deletes every
					// stored choice of that question. Two incoming questions with the same Id make
					// Add throw.
					choiceDictionary.Add(key, question.Choices.IsNullOrEmpty() ? new List<Choice>() : question.Choices);
				}
			}

			if (!choiceDictionary.IsNullOrEmpty())
			{
				var allChoicesDic = _choiceDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.QuestionId);
				var choiceInsertList = new List<Choice>();
				var choiceUpdateList = new List<Choice>();
				var choiceDeleteList = new List<Choice>();
				foreach (var kvp in choiceDictionary)
				{
					var key = kvp.Key;
					var choiceList = kvp.Value;
					if (!allChoicesDic.TryGetValue(key, out List<Choice> entityList))
					{
						foreach (var choice in choiceList)
						{
							choiceInsertList.Add(choice);
						}
						continue;
					}

					// For example, stored choices 1, 2, 3 and incoming 2, 4 give deletes for 1 and
					// 3, an insert for 4, and an update for 2 only if AreDifferent reports a
					// change.
					var idHashSet = choiceList.Select(a => a.Id).ToHashSet();
					foreach (var entity in entityList)
					{
						if (!idHashSet.Contains(entity.Id))
						{
							choiceDeleteList.Add(entity);
						}
					}

					var entityDic = entityList.ToDictionary(a => a.Id);
					foreach(var choice in choiceList)
					{
						if(!entityDic.TryGetValue(choice.Id, out Choice entity))
						{
							choiceInsertList.Add(choice);
						}
						else if(entity.AreDifferent(choice))
						{
							choiceUpdateList.Add(choice);
						}
					}
				}

				// Counts from these choice calls are not added to result.
				if (!choiceInsertList.IsNullOrEmpty())
				{
					_choiceDataAccess.InsertAll(choiceInsertList);
				}
				if (!choiceUpdateList.IsNullOrEmpty())
				{
					_choiceDataAccess.UpdateAll(choiceUpdateList);
				}
				if (!choiceDeleteList.IsNullOrEmpty())
				{
					_choiceDataAccess.DeleteAll(choiceDeleteList);
				}
			}

			return result;
		}

		private int DeleteAllChildData(IEnumerable<Question> questionList)
		{
			var result = 0;
			if (!questionList.IsNullOrEmpty())
			{
				var questionIdHashSet = questionList.Select(a => a.Id).ToHashSet();
				if (!questionIdHashSet.IsNullOrEmpty())
				{
					// This follows the same rule as reads: fewer ids than InClauseLimit filter
					// inside the query, otherwise every row is read and filtered in memory.
					var isInClause = questionIdHashSet.Count < _choiceDataAccess.InClauseLimit();
					var choiceList = isInClause
						? _choiceDataAccess.GetBase(_ => questionIdHashSet.Contains(_.QuestionId)).ToNullSafeList()
						: _choiceDataAccess.GetBase().EmptyIfNull().Where(a => questionIdHashSet.Contains(a.QuestionId)).ToList();
					if (!choiceList.IsNullOrEmpty())
					{
						// Choices are deleted before their questions so that no stored choice is
						// left referring to a deleted question.
						_choiceDataAccess.DeleteAll(choiceList);
					}

					// Questions are re-read from storage so that only rows that exist are passed
					// to the base delete.
					var allQuestions = isInClause
						? GetBase(_ => questionIdHashSet.Contains(_.Id)).ToNullSafeList()
						: GetBase().EmptyIfNull().Where(a => questionIdHashSet.Contains(a.Id)).ToList();

					if (!allQuestions.IsNullOrEmpty())
					{
						result += base.DeleteAll(allQuestions);
					}
				}
			}
			return result;
		}
	}
}
